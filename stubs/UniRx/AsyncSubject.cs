// Stand-in for UniRx.AsyncSubject<T>: gives only the last value, at completion, to current and later observers.
using System;

namespace UniRx
{
    /// <summary>
    /// Unlike UniRx's AsyncSubject, which can be awaited through GetAwaiter and GetResult, this
    /// stub has no awaiter members.
    /// </summary>
    public sealed class AsyncSubject<T> : ISubject<T>, IDisposable
    {
        private readonly object gate = new object();
        private IObserver<T>[] observers = new IObserver<T>[0];
        private T lastValue;
        private bool hasValue;
        private bool stopped;
        private Exception error;
        private bool disposed;

        public T Value
        {
            get
            {
                lock (gate)
                {
                    CheckDisposed();
                    if (!stopped) throw new InvalidOperationException("AsyncSubject is not completed yet");
                    if (error != null) throw error;
                    return lastValue;
                }
            }
        }

        public bool HasObservers { get { lock (gate) return observers.Length > 0; } }
        public bool IsCompleted { get { lock (gate) return stopped; } }

        public void OnNext(T value)
        {
            lock (gate) { CheckDisposed(); if (stopped) return; hasValue = true; lastValue = value; }
        }

        public void OnError(Exception exception)
        {
            if (exception == null) throw new ArgumentNullException("exception");
            IObserver<T>[] current;
            lock (gate)
            {
                CheckDisposed();
                if (stopped) return;
                stopped = true; error = exception; current = observers; observers = new IObserver<T>[0];
            }
            foreach (var o in current) o.OnError(exception);
        }

        public void OnCompleted()
        {
            IObserver<T>[] current;
            T value;
            bool has;
            lock (gate)
            {
                CheckDisposed();
                if (stopped) return;
                stopped = true; current = observers; observers = new IObserver<T>[0]; value = lastValue; has = hasValue;
            }
            foreach (var o in current)
            {
                if (has) o.OnNext(value);
                o.OnCompleted();
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            Exception ex;
            T value;
            bool has;
            lock (gate)
            {
                CheckDisposed();
                if (!stopped)
                {
                    observers = ArrayOps.Add(observers, observer);
                    return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
                }
                ex = error; value = lastValue; has = hasValue;
            }
            if (ex != null) observer.OnError(ex);
            else
            {
                if (has) observer.OnNext(value);
                observer.OnCompleted();
            }
            return Disposable.Empty;
        }

        public void Dispose()
        {
            lock (gate) { disposed = true; observers = new IObserver<T>[0]; }
        }

        private void CheckDisposed() { if (disposed) throw new ObjectDisposedException("AsyncSubject"); }
    }
}
