// Stand-in for UniRx.Scheduler: the schedulers. Immediate runs work at once (sleeping for a delay), CurrentThread
// queues work on the calling thread until the running item returns, ThreadPool uses the .NET thread pool and
// timers, MainThread runs work on the engine's frame loop (queued to the next frame; delays counted in game time).
using System;

namespace UniRx
{
    public static class Scheduler
    {
        public static readonly IScheduler Immediate = new ImmediateScheduler();
        public static readonly IScheduler CurrentThread = new CurrentThreadScheduler();
        public static readonly IScheduler ThreadPool = new ThreadPoolScheduler();

        private static IScheduler mainThread;
        // Asked for while an observable chain is built, normally on the main thread: the dispatcher is made then.
        public static IScheduler MainThread
        {
            get
            {
                MainThreadDispatcher.EnsureOnMainThread();
                return mainThread ?? (mainThread = new MainThreadScheduler());
            }
        }

        public static DateTimeOffset Now { get { return DateTimeOffset.UtcNow; } }

        internal static TimeSpan Normalize(TimeSpan t) { return t < TimeSpan.Zero ? TimeSpan.Zero : t; }
    }
}
