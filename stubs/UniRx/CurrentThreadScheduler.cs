// Part of the UniRx stand-in: Scheduler.CurrentThread: work scheduled while other work runs on this thread is queued and run after it (a trampoline).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UniRx
{
    internal sealed class CurrentThreadScheduler : IScheduler
    {
        [ThreadStatic] private static Queue<KeyValuePair<DateTimeOffset, Action>> queue;

        public DateTimeOffset Now { get { return UniRx.Scheduler.Now; } }

        public IDisposable Schedule(Action action) { return Schedule(TimeSpan.Zero, action); }

        public IDisposable Schedule(TimeSpan dueTime, Action action)
        {
            var cancel = new BooleanDisposable();
            Action run = () => { if (!cancel.IsDisposed) action(); };
            var due = Now + UniRx.Scheduler.Normalize(dueTime);
            if (queue != null)
            {
                // Queued work runs in the order it was queued in this stub; UniRx's trampoline
                // orders queued work by due time.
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
}
