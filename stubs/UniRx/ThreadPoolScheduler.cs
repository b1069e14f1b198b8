// Part of the UniRx stand-in: Scheduler.ThreadPool: work runs on the .NET thread pool; delayed work from a timer.
using System;
using System.Threading;

namespace UniRx
{
    internal sealed class ThreadPoolScheduler : IScheduler
    {
        public DateTimeOffset Now { get { return UniRx.Scheduler.Now; } }

        public IDisposable Schedule(Action action)
        {
            var cancel = new BooleanDisposable();
            System.Threading.ThreadPool.QueueUserWorkItem(_ => { if (!cancel.IsDisposed) action(); });
            return cancel;
        }

        public IDisposable Schedule(TimeSpan dueTime, Action action)
        {
            var cancel = new BooleanDisposable();
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                if (!cancel.IsDisposed) action();
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change((long)UniRx.Scheduler.Normalize(dueTime).TotalMilliseconds, Timeout.Infinite);
            return Disposable.Create(() => { cancel.Dispose(); timer.Dispose(); });
        }
    }
}
