// Part of the UniRx stand-in: Scheduler.Immediate: runs work at once on the calling thread (sleeping first for a delay).
using System;
using System.Threading;

namespace UniRx
{
    internal sealed class ImmediateScheduler : IScheduler
    {
        public DateTimeOffset Now { get { return UniRx.Scheduler.Now; } }

        public IDisposable Schedule(Action action)
        {
            action();
            return Disposable.Empty;
        }

        public IDisposable Schedule(TimeSpan dueTime, Action action)
        {
            var wait = UniRx.Scheduler.Normalize(dueTime);
            if (wait.Ticks > 0) Thread.Sleep(wait);
            action();
            return Disposable.Empty;
        }
    }
}
