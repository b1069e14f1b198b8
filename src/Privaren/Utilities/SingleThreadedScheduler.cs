using System;
using System.Collections.Generic;
using System.Threading;
using UniRx;

namespace Privaren.Utilities
{
    /// <summary>
    /// A scheduler that runs all its work, one item after another, on one dedicated background
    /// thread (started on first use). Work scheduled with a delay waits on that thread's timer
    /// before it is queued. Disposing a returned handle before the work starts skips it.
    /// </summary>
    public class SingleThreadedScheduler : IScheduler
    {
        private readonly Queue<KeyValuePair<BooleanDisposable, Action>> queue = new Queue<KeyValuePair<BooleanDisposable, Action>>();
        private readonly object gate = new object();
        private Thread thread;

        public DateTimeOffset Now
        {
            get { return DateTimeOffset.UtcNow; }
        }

        public IDisposable Schedule(Action action)
        {
            var cancel = new BooleanDisposable();
            lock (gate)
            {
                queue.Enqueue(new KeyValuePair<BooleanDisposable, Action>(cancel, action));
                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true, Name = "SingleThreadedScheduler" };
                    thread.Start();
                }
                Monitor.Pulse(gate);
            }
            return cancel;
        }

        public IDisposable Schedule(TimeSpan dueTime, Action action)
        {
            if (dueTime <= TimeSpan.Zero)
                return Schedule(action);

            var cancel = new BooleanDisposable();
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                if (!cancel.IsDisposed)
                    Schedule(() => { if (!cancel.IsDisposed) action(); });
            }, null, dueTime, TimeSpan.FromMilliseconds(-1));
            return cancel;
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<BooleanDisposable, Action> work;
                lock (gate)
                {
                    while (queue.Count == 0)
                        Monitor.Wait(gate);
                    work = queue.Dequeue();
                }
                if (!work.Key.IsDisposed)
                    work.Value();
            }
        }
    }
}
