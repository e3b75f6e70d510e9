using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>
/// 程序入口。
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        if (!DesktopRuntimePrereq.TryContinueAfterRuntimeHint())
            return;

        Application.Run(new ZhubaoMainForm());
    }
}
