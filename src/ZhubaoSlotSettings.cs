namespace ZhuBaoTool;

/// <summary>
/// 单个槽位（一个游戏窗口）保存的选项。
/// </summary>
internal sealed class ZhubaoSlotSettings
{
    /// <summary>选中的功能子页：0 日常任务，1 其他功能。</summary>
    public int TaskTabIndex { get; set; }

    /// <summary>日常任务：科举答题。</summary>
    public bool DailyKeju { get; set; }

    /// <summary>其他功能：循环点击。</summary>
    public bool OtherLoopClick { get; set; }

    /// <summary>循环点击的图片（img 下的相对路径）。</summary>
    public string OtherLoopClickPic { get; set; } = "";

    /// <summary>循环点击的次数。</summary>
    public int OtherLoopClickCount { get; set; } = 1;
}
