using System.Drawing;
using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>「其他功能」子页：循环点击（图片与次数）。</summary>
internal sealed class ZhubaoOtherFeaturesTabPanel : UserControl
{
    private const int MinLoopClickCount = 1;
    private const int MaxLoopClickCount = 999;

    private readonly CheckBox _loopClickCheck = new();
    private readonly TextBox _picBox = new();
    private readonly TextBox _countBox = new();
    private bool _idle = true;

    /// <param name="onUserChanged">用户每次修改后调用（槽位面板据此保存）。</param>
    public ZhubaoOtherFeaturesTabPanel(Action onUserChanged)
    {
        BackColor = ZhubaoUiTheme.Bg;
        Padding = new Padding(8);

        _loopClickCheck.Text = "循环点击";
        _loopClickCheck.AutoSize = true;
        _loopClickCheck.Location = new Point(10, 10);
        _loopClickCheck.ForeColor = ZhubaoUiTheme.TextPrimary;
        _loopClickCheck.CheckedChanged += (_, _) =>
        {
            RefreshAuxiliaryEnabled(_idle);
            onUserChanged();
        };

        var picLabel = new Label { Text = "图片", AutoSize = true, Location = new Point(10, 44), ForeColor = ZhubaoUiTheme.TextSecondary };
        _picBox.Location = new Point(52, 40);
        _picBox.Width = 120;
        ZhubaoUiTheme.StyleTextBox(_picBox);
        _picBox.TextChanged += (_, _) => onUserChanged();

        var countLabel = new Label { Text = "次数", AutoSize = true, Location = new Point(10, 78), ForeColor = ZhubaoUiTheme.TextSecondary };
        _countBox.Location = new Point(52, 74);
        _countBox.Width = 60;
        ZhubaoUiTheme.StyleTextBox(_countBox);
        _countBox.TextChanged += (_, _) => onUserChanged();

        Controls.Add(_loopClickCheck);
        Controls.Add(picLabel);
        Controls.Add(_picBox);
        Controls.Add(countLabel);
        Controls.Add(_countBox);
    }

    public void LoadFromSettings(ZhubaoSlotSettings slot)
    {
        _loopClickCheck.Checked = slot.OtherLoopClick;
        _picBox.Text = slot.OtherLoopClickPic;
        _countBox.Text = slot.OtherLoopClickCount.ToString();
    }

    /// <summary>写回槽位；次数框无数字时记为 0。</summary>
    public void PersistToSlot(ZhubaoSlotSettings slot)
    {
        slot.OtherLoopClick = _loopClickCheck.Checked;
        slot.OtherLoopClickPic = _picBox.Text;
        slot.OtherLoopClickCount = int.TryParse(_countBox.Text.Trim(), out int count) ? count : 0;
    }

    /// <summary>规范化：图片去首尾空白，次数限定在 1～999；写回槽位与输入框。</summary>
    public void ApplyNormalizedFields(ZhubaoSlotSettings slot)
    {
        slot.OtherLoopClickPic = slot.OtherLoopClickPic.Trim();
        slot.OtherLoopClickCount = Math.Min(MaxLoopClickCount, Math.Max(MinLoopClickCount, slot.OtherLoopClickCount));
        string pic = slot.OtherLoopClickPic;
        string count = slot.OtherLoopClickCount.ToString();
        _picBox.Text = pic;
        _countBox.Text = count;
    }

    /// <summary>空闲且勾选循环点击时，图片与次数框可编辑。</summary>
    public void RefreshAuxiliaryEnabled(bool idle)
    {
        bool enabled = idle && _loopClickCheck.Checked;
        _picBox.Enabled = enabled;
        _countBox.Enabled = enabled;
    }

    /// <summary>运行中禁用勾选与输入框。</summary>
    public void SetRunning(bool running)
    {
        _idle = !running;
        _loopClickCheck.Enabled = !running;
        RefreshAuxiliaryEnabled(_idle);
    }
}
