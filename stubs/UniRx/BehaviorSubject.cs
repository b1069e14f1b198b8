// Stand-in for UniRx.BehaviorSubject<T>: a subject that keeps its latest value and gives it to each new observer.
using System;

namespace UniRx
{
    public sealed class BehaviorSubject<T> : ISubject<T>, IDisposable
    {
        private readonly object gate = new object();
        private IObserver<T>[] observers = new IObserver<T>[0];
        private T lastValue;
        private bool stopped;
        private Exception error;
        private bool disposed;

        public BehaviorSubject(T defaultValue) { lastValue = defaultValue; }

        public T Value
        {
            get
            {
                lock (gate)
                {
                    CheckDisposed();
                    if (error != null) throw error;
                    return lastValue;
                }
            }
        }

        public bool HasObservers { get { lock (gate) return observers.Length > 0; } }
        public bool IsDisposed { get { lock (gate) return disposed; } }

        public void OnNext(T value)
        {
            IObserver<T>[] current;
            lock (gate) { CheckDisposed(); if (stopped) return; lastValue = value; current = observers; }
            foreach (var o in current) o.OnNext(value);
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
            lock (gate)
            {
                CheckDisposed();
                if (stopped) return;
                stopped = true; current = observers; observers = new IObserver<T>[0];
            }
            foreach (var o in current) o.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            Exception ex;
            T value;
            lock (gate)
            {
                CheckDisposed();
                ex = error;
                value = lastValue;
                if (!stopped) observers = ArrayOps.Add(observers, observer);
            }
            if (ex != null) { observer.OnError(ex); return Disposable.Empty; }
            if (stopped) { observer.OnCompleted(); return Disposable.Empty; }
            observer.OnNext(value);
            return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
        }

        public void Dispose()
        {
            lock (gate) { disposed = true; observers = new IObserver<T>[0]; lastValue = default(T); }
        }

        private void CheckDisposed() { if (disposed) throw new ObjectDisposedException("BehaviorSubject"); }
    }
}
