using System.Drawing;
using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>
/// 界面配色、字体与按钮／输入框样式。
/// </summary>
internal static class ZhubaoUiTheme
{
    public static readonly Color Bg = Color.FromArgb(245, 246, 248);
    public static readonly Color Surface = Color.White;
    public static readonly Color TabBar = Color.FromArgb(232, 235, 240);
    public static readonly Color TabSelected = Color.FromArgb(59, 110, 200);
    public static readonly Color TabInactive = Color.FromArgb(224, 228, 234);
    public static readonly Color Border = Color.FromArgb(200, 205, 214);
    public static readonly Color TextPrimary = Color.FromArgb(33, 37, 41);
    public static readonly Color TextSecondary = Color.FromArgb(90, 98, 110);
    public static readonly Color TextMuted = Color.FromArgb(140, 147, 158);
    public static readonly Color Success = Color.FromArgb(40, 150, 70);

    private static readonly Color StopRed = Color.FromArgb(200, 55, 55);

    public static Font UiFont(float size, FontStyle style = FontStyle.Regular) =>
        new("Microsoft YaHei UI", size, style);

    /// <summary>单线边框输入框；不设底色，禁用时保持系统的灰色。</summary>
    public static void StyleTextBox(TextBox box)
    {
        box.BorderStyle = BorderStyle.FixedSingle;
        box.ForeColor = TextPrimary;
    }

    /// <summary>主操作按钮：主题蓝底白字。</summary>
    public static void StylePrimaryButton(Button button) => StyleFlat(button, TabSelected, Color.White, TabSelected);

    /// <summary>次要按钮：白底描边。</summary>
    public static void StyleSecondaryButton(Button button) => StyleFlat(button, Surface, TextPrimary, Border);

    /// <summary>停止按钮：红底白字。</summary>
    public static void StyleStopButton(Button button) => StyleFlat(button, StopRed, Color.White, StopRed);

    private static void StyleFlat(Button button, Color back, Color fore, Color border)
    {
        button.FlatStyle = FlatStyle.Flat;
        button.FlatAppearance.BorderColor = border;
        button.FlatAppearance.BorderSize = 1;
        button.BackColor = back;
        button.ForeColor = fore;
        button.UseVisualStyleBackColor = false;
    }
}
