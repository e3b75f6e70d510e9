/*
 * Startup check for an installed 32-bit Windows desktop runtime with major version 8 or 9. It
 * looks in four registry locations (machine and user hives, each with the 32-bit and 64-bit views)
 * and then in the default x86 shared-framework folder, stopping at the first match. If nothing is
 * found, a warning box lets the user continue (OK gives true) or stop (Cancel gives false).
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZhuBaoTool;

/// <summary>
/// 启动前判断是否可继续（含 .NET 桌面运行时识别）。
/// </summary>
internal static class DesktopRuntimePrereq
{
    private const string Hint =
        "未在常见位置检测到 .NET 8「Windows 桌面运行时」（x86，32 位）安装痕迹（注册表或默认目录）。\n\n" +
        "若尚未安装，请先安装后再使用本程序：\n" +
        "https://dotnet.microsoft.com/zh-cn/download/dotnet/8.0\n" +
        "（选「桌面运行时」→ Windows → x86；勿选 x64，与本程序 32 位不匹配）\n\n" +
        "若您确认本机已安装 x86 桌面运行时，请点击「确定」尝试继续启动。\n" +
        "点击「取消」可退出。";

    /// <summary>
    /// 若探测不到桌面运行时则提示可继续或退出。
    /// </summary>
    public static bool TryContinueAfterRuntimeHint()
    {
        // A successful detection skips the dialog entirely.
        if (HasDesktop80OrLater_x86())
            return true;

        DialogResult r = MessageBox.Show(
            Hint,
            "welvovex — 运行环境",
            MessageBoxButtons.OKCancel,
            MessageBoxIcon.Warning);

        return r == DialogResult.OK;
    }

    private static bool HasDesktop80OrLater_x86()
    {
        // Any exception while probing counts as not found, which leads to the warning instead of a
        // crash.
        try
        {
            // x86 运行时的共享框架列表（32 位 dotnet 安装信息）；64 位机常见位置
            if (HasDesktop80PlusUnderKey(RegistryHive.LocalMachine, RegistryView.Registry32,
                    @"SOFTWARE\dotnet\Setup\InstalledVersions\x86\sharedfx\Microsoft.WindowsDesktop.App"))
                return true;

            // The same data read through the explicit WOW6432Node subkey in the 64-bit view, so
            // the key is found whichever view it was written under.
            if (HasDesktop80PlusUnderKey(RegistryHive.LocalMachine, RegistryView.Registry64,
                    @"SOFTWARE\WOW6432Node\dotnet\Setup\InstalledVersions\x86\sharedfx\Microsoft.WindowsDesktop.App"))
                return true;

            // The current-user hive is checked with the same two paths.
            if (HasDesktop80PlusUnderKey(RegistryHive.CurrentUser, RegistryView.Registry32,
                    @"SOFTWARE\dotnet\Setup\InstalledVersions\x86\sharedfx\Microsoft.WindowsDesktop.App"))
                return true;

            if (HasDesktop80PlusUnderKey(RegistryHive.CurrentUser, RegistryView.Registry64,
                    @"SOFTWARE\WOW6432Node\dotnet\Setup\InstalledVersions\x86\sharedfx\Microsoft.WindowsDesktop.App"))
                return true;

            return HasDesktop80PlusUnderSharedFolder_x86();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True when the key exists and any version subkey name starts with 8. or 9.; a missing key
    /// gives false. Both keys are disposed by the using declarations.
    /// </summary>
    private static bool HasDesktop80PlusUnderKey(RegistryHive hive, RegistryView view, string subKey)
    {
        using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
        using RegistryKey? key = baseKey.OpenSubKey(subKey);
        if (key is null)
            return false;

        string[] names = key.GetSubKeyNames();
        return names.Any(IsDesktop80OrLaterFolderName);
    }

    /// <summary>
    /// Only the prefix is compared, ordinally: 8.0.1 and 9.0.0 match, while 10.0.0 and 7.0.20 do
    /// not.
    /// </summary>
    private static bool IsDesktop80OrLaterFolderName(string name) =>
        name.StartsWith("8.", StringComparison.Ordinal) || name.StartsWith("9.", StringComparison.Ordinal);

    /// <summary>32 位默认目录：Program Files (x86)\dotnet\shared\Microsoft.WindowsDesktop.App\8.*</summary>
    private static bool HasDesktop80PlusUnderSharedFolder_x86()
    {
        try
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string desktopApp = Path.Combine(root, "dotnet", "shared", "Microsoft.WindowsDesktop.App");
            if (!Directory.Exists(desktopApp))
                return false;

            // Each version folder name goes through the same prefix rule; GetFileName may return
            // null, and those entries are skipped.
            return Directory.GetDirectories(desktopApp)
                .Select(Path.GetFileName)
                .Any(n => n != null && IsDesktop80OrLaterFolderName(n));
        }
        catch
        {
            // Access or IO errors also count as not found.
            return false;
        }
    }
}
