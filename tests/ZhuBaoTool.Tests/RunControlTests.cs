/*
 * Checks the two things a run's start, pause and stop depend on. First, how the session's pause
 * gate answers a paused flag that the test flips, together with its EnterPause and LeavePause
 * hooks and its cancellation token. Second, how ZhubaoEngineStaRunner hands back completion,
 * faults and cancellation of an async body that it keeps on one STA thread.
 */
using Xunit;

namespace ZhuBaoTool.Tests;

/// <summary>What the panel's start, pause and stop rest on: the session's pause gate and the STA runner.</summary>
public sealed class RunControlTests
{
    /// <summary>
    /// Waits up to ten seconds and swallows the AggregateException from a faulted or cancelled
    /// task, so callers can read its Status or Exception. If time runs out, the task is still
    /// returned.
    /// </summary>
    private static Task Settle(Task task)
    {
        try
        {
            task.Wait(TimeSpan.FromSeconds(10));
        }
        catch (AggregateException)
        {
        }

        return task;
    }

    [Fact]
    public async Task PauseGateWaitsUntilResumedAndAgainAfterAFailedRebindAndEndsOnCancel()
    {
        bool paused = false;
        int entered = 0, left = 0;
        using var cts = new CancellationTokenSource();
        var session = new ZhubaoSession(new dmsoft(), IntPtr.Zero, cts.Token, _ => { }, ".", new ZhubaoSlotSettings(), () => paused)
        {
            EnterPause = () => entered++,
            // the first rebind fails and leaves the run paused, as the panel does
            LeavePause = () => paused = ++left == 1,
        };

        await session.WaitIfPausedAsync();
        Assert.Equal((0, 0), (entered, left));

        paused = true;
        Task gate = session.WaitIfPausedAsync();
        await Task.Delay(500);
        Assert.Equal((1, 0, false), (entered, left, gate.IsCompleted));
        paused = false;
        await Task.Delay(500);
        Assert.Equal((1, 1, false), (entered, left, gate.IsCompleted));
        // The LeavePause hook has just set paused back to true, so it must be cleared again here.
        paused = false;
        await Settle(gate);
        Assert.Equal((1, 2, TaskStatus.RanToCompletion), (entered, left, gate.Status));

        paused = true;
        gate = session.WaitIfPausedAsync();
        // Cancelling while paused must end the pending gate with an OperationCanceledException
        // instead of leaving it waiting.
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => gate);
    }

    [Fact]
    public void StaRunnerEndsAsItsBodyEndsAndKeepsItOnOneStaThread()
    {
        var threads = new List<(ApartmentState, int)>();
        Task done = ZhubaoEngineStaRunner.RunAsync(
            async () =>
            {
                threads.Add((Thread.CurrentThread.GetApartmentState(), Thread.CurrentThread.ManagedThreadId));
                await Task.Delay(50);
                threads.Add((Thread.CurrentThread.GetApartmentState(), Thread.CurrentThread.ManagedThreadId));
            },
            CancellationToken.None);
        Assert.Equal(TaskStatus.RanToCompletion, Settle(done).Status);
        Assert.Equal(ApartmentState.STA, threads[0].Item1);
        // Equal tuples show that the code after the await resumed on the same STA thread.
        Assert.Equal(threads[0], threads[1]);

        Task faulted = Settle(ZhubaoEngineStaRunner.RunAsync(
            async () =>
            {
                await Task.Yield();
                throw new InvalidOperationException("boom");
            },
            CancellationToken.None));
        Assert.IsType<InvalidOperationException>(faulted.Exception?.InnerException);

        using var cts = new CancellationTokenSource();
        cts.Cancel();
        // The token is already cancelled, so the returned task must end Canceled rather than
        // faulted.
        Task cancelled = Settle(ZhubaoEngineStaRunner.RunAsync(() => Task.Delay(1000, cts.Token), cts.Token));
        Assert.True(cancelled.IsCanceled);
    }
}
