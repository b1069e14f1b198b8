using System;
using System.Threading;
using UniRx;

/// <summary>
/// Runs an action over and over until the returned handle is disposed: on a background thread
/// with a pause between runs, or on the main thread once a frame.
/// </summary>
public static class Runnable
{
    private class ThreadedRunner : IDisposable
    {
        private readonly Action action;
        private readonly TimeSpan interval;
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private readonly Thread thread;

        public ThreadedRunner(Action action, TimeSpan interval)
        {
            this.action = action;
            this.interval = interval;
            thread = new Thread(Loop) { IsBackground = true, Name = "Runnable" };
            thread.Start();
        }

        private void Loop()
        {
            // Waiting on the event both paces the loop and ends it as soon as Dispose is called.
            do
            {
                action();
            } while (!stopped.WaitOne(interval));
        }

        public void Dispose()
        {
            stopped.Set();
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }
    }

    public static IDisposable MakeThreaded(Action action, TimeSpan interval)
    {
        return new ThreadedRunner(action, interval);
    }

    public static IDisposable MakeMainThread(Action action)
    {
        return Observable.EveryUpdate().Subscribe(_ => action());
    }
}
