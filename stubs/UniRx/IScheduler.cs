// Stand-in for UniRx.IScheduler: runs work now or after a delay, and tells the time.
using System;

namespace UniRx
{
    public interface IScheduler
    {
        DateTimeOffset Now { get; }
        IDisposable Schedule(Action action);
        IDisposable Schedule(TimeSpan dueTime, Action action);
    }
}
