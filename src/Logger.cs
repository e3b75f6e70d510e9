/*
 * Three Write overloads take a message, optionally with a category and an exception; each body is
 * empty, so calls have no effect.
 */
using System;

namespace ZhuBaoTool;

/// <summary>
/// 助手日志：当前版本不写出任何内容。
/// </summary>
internal static class Logger
{
    public static void Write(string message)
    {
    }

    /// <summary>带业务分类的重载。</summary>
    public static void Write(string context, string message)
    {
    }

    /// <summary>带异常信息的重载。</summary>
    public static void Write(string context, string message, Exception ex)
    {
    }
}
