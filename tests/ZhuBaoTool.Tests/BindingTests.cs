using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace ZhuBaoTool.Tests;

public sealed class BindingTests
{
    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11.so.6")]
    private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    /// <summary>What a user does by clicking the game window: give it the X input focus.</summary>
    private static void FocusWindow(IntPtr window)
    {
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        XSetInputFocus(display, window, 2, IntPtr.Zero);
        XCloseDisplay(display);
    }

    [Fact]
    public void BindingRecordsTheWindowFocusedWithinThreeSeconds() => TestSupport.OnUiThread(() =>
    {
        using var owner = new Form();
        var panel = new ZhubaoSlotPanel(new ZhubaoSlotSettings(), ".", _ => { });
        owner.Controls.Add(panel);
        owner.Show();
        using var game = new Form { Text = "game" };
        game.Show();
        // a failed bind opens a modal message box: close it so that the test fails instead of hanging
        using var watchdog = new System.Windows.Forms.Timer { Interval = 8000 };
        watchdog.Tick += (_, _) => Application.OpenForms.Cast<Form>().Where(f => f != owner && f != game).ToList().ForEach(f => f.Close());
        watchdog.Start();
        Button bind = TestSupport.Find<Button>(panel).Single(b => b.Text == "绑定");

        bind.PerformClick();
        TestSupport.PumpUntil(() => false, 1);
        FocusWindow(game.Handle);
        TestSupport.PumpUntil(() => bind.Text == "已绑定", 6);

        Assert.Equal("已绑定", bind.Text);
    });
}
