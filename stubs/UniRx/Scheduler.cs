// Stand-in for UniRx.Scheduler: the schedulers. Immediate runs work at once (sleeping for a delay), CurrentThread
// queues work on the calling thread until the running item returns, ThreadPool uses the .NET thread pool and
// timers, MainThread runs work on the engine's frame loop (queued to the next frame; delays counted in game time).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UniRx
{
    public static class Scheduler
    {
        public static readonly IScheduler Immediate = new ImmediateScheduler();
        public static readonly IScheduler CurrentThread = new CurrentThreadScheduler();
        public static readonly IScheduler ThreadPool = new ThreadPoolScheduler();

        private static IScheduler mainThread;
        public static IScheduler MainThread { get { return mainThread ?? (mainThread = new MainThreadScheduler()); } }

        public static DateTimeOffset Now { get { return DateTimeOffset.UtcNow; } }

        internal static TimeSpan Normalize(TimeSpan t) { return t < TimeSpan.Zero ? TimeSpan.Zero : t; }

        private sealed class ImmediateScheduler : IScheduler
        {
            public DateTimeOffset Now { get { return Scheduler.Now; } }

            public IDisposable Schedule(Action action)
            {
                action();
                return Disposable.Empty;
            }

            public IDisposable Schedule(TimeSpan dueTime, Action action)
            {
                var wait = Normalize(dueTime);
                if (wait.Ticks > 0) Thread.Sleep(wait);
                action();
                return Disposable.Empty;
            }
        }

        private sealed class CurrentThreadScheduler : IScheduler
        {
            [ThreadStatic] private static Queue<KeyValuePair<DateTimeOffset, Action>> queue;

            public DateTimeOffset Now { get { return Scheduler.Now; } }

            public IDisposable Schedule(Action action) { return Schedule(TimeSpan.Zero, action); }

            public IDisposable Schedule(TimeSpan dueTime, Action action)
            {
                var cancel = new BooleanDisposable();
                Action run = () => { if (!cancel.IsDisposed) action(); };
                var due = Now + Normalize(dueTime);
                if (queue != null)
                {
                    queue.Enqueue(new KeyValuePair<DateTimeOffset, Action>(due, run));
                    return cancel;
                }
                queue = new Queue<KeyValuePair<DateTimeOffset, Action>>();
                try
                {
                    queue.Enqueue(new KeyValuePair<DateTimeOffset, Action>(due, run));
                    while (queue.Count > 0)
                    {
                        var item = queue.Dequeue();
                        var wait = item.Key - Now;
                        if (wait.Ticks > 0) Thread.Sleep(wait);
                        item.Value();
                    }
                }
                finally { queue = null; }
                return cancel;
            }
        }

        private sealed class ThreadPoolScheduler : IScheduler
        {
            public DateTimeOffset Now { get { return Scheduler.Now; } }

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
                timer.Change((long)Normalize(dueTime).TotalMilliseconds, Timeout.Infinite);
                return Disposable.Create(() => { cancel.Dispose(); timer.Dispose(); });
            }
        }
    }
}
