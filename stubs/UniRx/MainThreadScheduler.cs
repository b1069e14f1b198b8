// Part of the UniRx stand-in: Scheduler.MainThread. Work is posted to the MainThreadDispatcher and runs in its next
// Update; delayed work runs in the first Update whose game time (UnityEngine.Time.time) reaches the due time.
using System;

namespace UniRx
{
    internal sealed class MainThreadScheduler : IScheduler
    {
        public DateTimeOffset Now { get { return Scheduler.Now; } }

        public IDisposable Schedule(Action action)
        {
            var cancel = new BooleanDisposable();
            MainThreadDispatcher.Post(_ => { if (!cancel.IsDisposed) action(); }, null);
            return cancel;
        }

        public IDisposable Schedule(TimeSpan dueTime, Action action)
        {
            var wait = Scheduler.Normalize(dueTime);
            if (wait == TimeSpan.Zero) return Schedule(action);
            return MainThreadDispatcher.ScheduleAfter((float)wait.TotalSeconds, action);
        }
    }
}
