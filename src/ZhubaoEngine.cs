namespace ZhuBaoTool;

/// <summary>
/// 按槽位勾选执行任务：日常任务（科举答题）与其他功能（循环点击）。
/// </summary>
internal static class ZhubaoEngine
{
    private const int FindPicWaitSeconds = 10;
    private const int LoopClickIntervalMilliseconds = 1000;

    /// <summary>日常任务：勾选科举答题时，按文件名顺序依次点击 img/richang/keju 下的图片。</summary>
    public static async Task RunDailyTasksAsync(ZhubaoSession session)
    {
        if (!session.Slot.DailyKeju)
        {
            session.Log("未勾选任何日常任务。");
            return;
        }

        session.Log("科举答题：开始。");
        string kejuDir = Path.Combine(session.ContentRoot, "img", "richang", "keju");
        foreach (string pic in Directory.GetFiles(kejuDir, "*.bmp").OrderBy(Path.GetFileName, StringComparer.Ordinal))
        {
            if (!await session.ClickPicAsync(pic, FindPicWaitSeconds))
            {
                session.Log("科举答题：未找到图片，任务结束。");
                return;
            }
        }

        session.Log("科举答题：结束。");
    }

    /// <summary>其他功能：勾选循环点击时，按次数每隔一秒点击一次所选图片。</summary>
    public static async Task RunOtherTasksAsync(ZhubaoSession session)
    {
        ZhubaoSlotSettings slot = session.Slot;
        if (!slot.OtherLoopClick)
        {
            session.Log("未勾选任何其他功能。");
            return;
        }

        string pic = Path.Combine(session.ContentRoot, "img", slot.OtherLoopClickPic);
        for (int i = 1; i <= slot.OtherLoopClickCount; i++)
        {
            if (i > 1)
                await Task.Delay(LoopClickIntervalMilliseconds, session.Token);

            if (!await session.ClickPicAsync(pic, FindPicWaitSeconds))
            {
                session.Log("循环点击：未找到图片，任务结束。");
                return;
            }

            session.Log("循环点击：第 " + i + "/" + slot.OtherLoopClickCount + " 次。");
        }
    }
}
