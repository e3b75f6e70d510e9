using System.Drawing;
using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>「日常任务」子页：科举答题。</summary>
internal sealed class ZhubaoDailyTasksTabPanel : UserControl
{
    private readonly CheckBox _kejuCheck = new();

    /// <param name="onUserChanged">用户每次修改后调用（槽位面板据此保存）。</param>
    public ZhubaoDailyTasksTabPanel(Action onUserChanged)
    {
        BackColor = ZhubaoUiTheme.Bg;
        Padding = new Padding(8);

        _kejuCheck.Text = "科举答题";
        _kejuCheck.AutoSize = true;
        _kejuCheck.Location = new Point(10, 10);
        _kejuCheck.ForeColor = ZhubaoUiTheme.TextPrimary;
        _kejuCheck.CheckedChanged += (_, _) => onUserChanged();
        Controls.Add(_kejuCheck);
    }

    /// <summary>是否勾选了科举答题。</summary>
    public bool IsDailyKejuChecked => _kejuCheck.Checked;

    public void LoadFromSettings(ZhubaoSlotSettings slot) => _kejuCheck.Checked = slot.DailyKeju;

    public void PersistToSlot(ZhubaoSlotSettings slot) => slot.DailyKeju = _kejuCheck.Checked;

    /// <summary>运行中禁用勾选。</summary>
    public void SetRunning(bool running) => _kejuCheck.Enabled = !running;
}
