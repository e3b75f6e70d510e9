using System.Drawing;
using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>
/// 主窗口：每个槽位一个 <see cref="ZhubaoSlotPanel"/>，下方为日志框。
/// </summary>
internal sealed class ZhubaoMainForm : Form
{
    private readonly ZhubaoSettings _settings = ZhubaoSettings.Load();
    private readonly List<ZhubaoSlotPanel> _slotPanels = new();
    private readonly FlowLayoutPanel _slotHost = new();
    private readonly TextBox _logBox = new();
    private readonly System.Windows.Forms.Timer _saveTimer = new() { Interval = 800 };

    public ZhubaoMainForm()
    {
        Text = "welvovex";
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = ZhubaoUiTheme.Bg;
        Font = ZhubaoUiTheme.UiFont(10f);

        _slotHost.Dock = DockStyle.Top;
        _slotHost.AutoSize = true;
        _slotHost.WrapContents = false;
        _slotHost.BackColor = ZhubaoUiTheme.Bg;

        string contentRoot = AppPaths.ResolveRoot();
        foreach (ZhubaoSlotSettings slot in _settings.Slots)
        {
            var panel = new ZhubaoSlotPanel(slot, contentRoot, AppendLog, SchedulePersistSettings, FlushPersistSettings);
            _slotPanels.Add(panel);
            _slotHost.Controls.Add(panel);
        }

        _logBox.Dock = DockStyle.Fill;
        _logBox.Multiline = true;
        _logBox.ReadOnly = true;
        _logBox.ScrollBars = ScrollBars.Vertical;
        _logBox.Font = ZhubaoUiTheme.UiFont(9f);
        ZhubaoUiTheme.StyleTextBox(_logBox);
        _logBox.BackColor = ZhubaoUiTheme.Surface;

        Controls.Add(_logBox);
        Controls.Add(_slotHost);
        ClientSize = new Size(Math.Max(420, 204 * _slotPanels.Count + 8), 266 + 8 + 160);

        _saveTimer.Tick += (_, _) =>
        {
            _saveTimer.Stop();
            FlushPersistSettings();
        };
    }

    private void AppendLog(string line) => _logBox.AppendText(line + Environment.NewLine);

    /// <summary>重新计时，稍后写盘。</summary>
    private void SchedulePersistSettings()
    {
        _saveTimer.Stop();
        _saveTimer.Start();
    }

    /// <summary>立即写盘；不触碰控件，可在线程池调用。</summary>
    private void FlushPersistSettings()
    {
        try
        {
            _settings.Save();
        }
        catch (Exception ex)
        {
            Logger.Write("[ZhubaoMainForm] 保存配置失败: " + ex.Message);
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        _saveTimer.Stop();
        foreach (ZhubaoSlotPanel panel in _slotPanels)
        {
            panel.SaveUiToSettings();
            panel.TearDownDmIfAny();
        }

        FlushPersistSettings();
    }
}
