using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace ZhuBaoTool.Tests;

/// <summary>The engine's jobs, run behind the licence check as the panel runs them: STA runner, session, dm stand-in.</summary>
public sealed class EngineTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "zhubao-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _log = new();

    public EngineTests()
    {
        string keju = Path.Combine(_root, "img", "richang", "keju");
        Directory.CreateDirectory(keju);
        using Bitmap a = Picture(Color.Red, Color.Blue), b = Picture(Color.Green, Color.Yellow);
        a.Save(Path.Combine(keju, "a.bmp"), ImageFormat.Bmp);
        b.Save(Path.Combine(keju, "b.bmp"), ImageFormat.Bmp);
        using var screen = new Bitmap(200, 120);
        using (Graphics g = Graphics.FromImage(screen))
            g.Clear(Color.Gray);
        Paste(screen, b, 10, 20);
        Paste(screen, a, 150, 80);
        string screenPath = Path.Combine(_root, "screen.bmp");
        screen.Save(screenPath, ImageFormat.Bmp);
        Environment.SetEnvironmentVariable("DM_SCREEN", screenPath);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DM_SCREEN", null);
        Directory.Delete(_root, true);
    }

    private static Bitmap Picture(Color first, Color second)
    {
        var pic = new Bitmap(12, 12);
        for (int y = 0; y < 12; y++)
            for (int x = 0; x < 12; x++)
                pic.SetPixel(x, y, (x / 3 + y / 3) % 2 == 0 ? first : second);
        return pic;
    }

    private static void Paste(Bitmap screen, Bitmap pic, int left, int top)
    {
        for (int y = 0; y < pic.Height; y++)
            for (int x = 0; x < pic.Width; x++)
                screen.SetPixel(left + x, top + y, pic.GetPixel(x, y));
    }

    /// <summary>Runs the job on the STA runner and returns the clicks that dm wrote.</summary>
    private List<string> RunClicks(Func<ZhubaoSession, Task> job, ZhubaoSlotSettings slot)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            var session = new ZhubaoSession(new dmsoft(), IntPtr.Zero, CancellationToken.None, _log.Add, _root, slot, () => false);
            Assert.True(ZhubaoEngineStaRunner.RunAsync(() => job(session), CancellationToken.None).Wait(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("dm LeftClick")).ToList();
    }

    [Fact]
    public void DailyKejuClicksItsPicturesInNameOrderAtTheirPlaces()
    {
        List<string> clicks = RunClicks(ZhubaoEngine.RunDailyTasksAsync, new ZhubaoSlotSettings { DailyKeju = true });

        Assert.Equal(new[] { "dm LeftClick 150,80", "dm LeftClick 10,20" }, clicks);
        Assert.Contains(_log, l => l.EndsWith("科举答题：结束。"));
    }

    [Fact]
    public void LoopClickClicksItsPictureTheChosenCountOfTimes()
    {
        var slot = new ZhubaoSlotSettings { OtherLoopClick = true, OtherLoopClickPic = "richang/keju/b.bmp", OtherLoopClickCount = 3 };

        List<string> clicks = RunClicks(ZhubaoEngine.RunOtherTasksAsync, slot);

        Assert.Equal(Enumerable.Repeat("dm LeftClick 10,20", 3), clicks);
    }
}
