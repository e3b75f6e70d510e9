using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZhuBaoTool.Tests;

/// <summary>Shared helpers: the program's data directory is fixed, so tests put back what they touch there.</summary>
internal static class TestSupport
{
    private static readonly BlockingCollection<Action> UiWork = new();

    static TestSupport()
    {
        var ui = new Thread(() =>
        {
            foreach (Action work in UiWork.GetConsumingEnumerable())
                work();
        });
        ui.IsBackground = true;
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
    }

    /// <summary>
    /// Runs <paramref name="body"/> on the one UI thread of the tests, as the program has one:
    /// Mono's WindowsFormsSynchronizationContext posts to the thread that first made a control.
    /// </summary>
    public static void OnUiThread(Action body)
    {
        ExceptionDispatchInfo? error = null;
        using var done = new ManualResetEventSlim();
        UiWork.Add(() =>
        {
            try
            {
                body();
            }
            catch (Exception ex)
            {
                error = ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
        error?.Throw();
    }

    /// <summary>Runs <paramref name="body"/>, then restores (or removes) the named file of the data directory.</summary>
    public static void WithDataFileRestored(string fileName, Action body)
    {
        string path = Path.Combine(AppPaths.DataRoot, fileName);
        byte[]? saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
        Directory.CreateDirectory(AppPaths.DataRoot);
        File.Delete(path);
        try
        {
            body();
        }
        finally
        {
            if (saved is null)
                File.Delete(path);
            else
                File.WriteAllBytes(path, saved);
        }
    }

    public static IEnumerable<T> Find<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : Enumerable.Empty<T>()).Concat(Find<T>(c)));

    /// <summary>Pumps window messages until <paramref name="done"/> holds or the time is up.</summary>
    public static void PumpUntil(Func<bool> done, double seconds)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
    }
}
