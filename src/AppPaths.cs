/*
 * Resolves the program's folders: the executable's own directory and a fixed subfolder under the
 * machine-wide application data folder. ResolveRoot returns the executable directory when it holds
 * an img subfolder and the data folder otherwise; LicenseManager builds its license path on
 * DataRoot.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZhuBaoTool;

/// <summary>
/// 可执行文件所在目录（img）与 ProgramData 下的数据目录路径。
/// </summary>
internal static class AppPaths
{
    /// <summary>
    /// 可执行文件所在文件夹（不含尾部路径分隔符）；img 作为该目录下子文件夹。
    /// </summary>
    public static string ContentRoot
    {
        get
        {
            try
            {
                // The main module path is preferred; if it is missing, empty or throws, the getter
                // falls back to AppContext.BaseDirectory. Both are trimmed of trailing separators.
                string? exe = Process.GetCurrentProcess().MainModule?.FileName;
                if (!string.IsNullOrEmpty(exe))
                {
                    string? dir = Path.GetDirectoryName(exe);
                    if (!string.IsNullOrEmpty(dir))
                        return dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
            }
            catch
            {
                // ignore
            }

            return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }

    /// <summary>
    /// ProgramData 下的程序数据目录（授权文件等）。
    /// </summary>
    public static string DataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "welvovex");

    /// <summary>
    /// 可执行文件目录下存在 img 时使用该目录，否则使用数据目录。
    /// </summary>
    public static string ResolveRoot()
    {
        string root = ContentRoot;
        // Only the presence of the img folder is checked, not its contents.
        if (Directory.Exists(Path.Combine(root, "img")))
            return root;
        return DataRoot;
    }
}
