using System.Collections.Concurrent;

namespace ZhuBaoTool;

/// <summary>
/// 在新的 STA 线程上运行引擎（大漠 COM 对象需要），其 await 之后的续体也回到该线程。
/// </summary>
internal static class ZhubaoEngineStaRunner
{
    /// <summary>
    /// 运行 <paramref name="body"/>；返回的任务随其结束：完成、带其异常失败，或在其抛出 <see cref="OperationCanceledException"/> 时取消。
    /// </summary>
    public static Task RunAsync(Func<Task> body, CancellationToken token)
    {
        var done = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            using var queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object?>>();
            SynchronizationContext.SetSynchronizationContext(new StaThreadContext(queue));
            Task task;
            try
            {
                task = body();
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }

            task.ContinueWith(_ => queue.CompleteAdding(), TaskScheduler.Default);
            foreach (var item in queue.GetConsumingEnumerable())
                item.Key(item.Value);

            Exception? error = task.Exception?.InnerException;
            if (task.IsCanceled || error is OperationCanceledException)
                done.TrySetCanceled(token);
            else if (error != null)
                done.TrySetException(error);
            else
                done.TrySetResult(null);
        });
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return done.Task;
    }

    /// <summary>把续体排入 STA 线程的队列。</summary>
    private sealed class StaThreadContext : SynchronizationContext
    {
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object?>> _queue;

        public StaThreadContext(BlockingCollection<KeyValuePair<SendOrPostCallback, object?>> queue) => _queue = queue;

        public override void Post(SendOrPostCallback d, object? state) =>
            _queue.Add(new KeyValuePair<SendOrPostCallback, object?>(d, state));
    }
}
