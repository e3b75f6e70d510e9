using System;
using System.Runtime.InteropServices;

namespace ZhuBaoTool;

/// <summary>
/// 绑定游戏窗口所需的 Win32 调用（user32.dll）。
/// </summary>
internal static class NativeWin
{
    /// <summary>句柄是否为现存窗口。</summary>
    [DllImport("user32.dll")]
    public static extern bool IsWindow(IntPtr hWnd);

    /// <summary>当前前台窗口句柄，无则为零。</summary>
    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();
}
