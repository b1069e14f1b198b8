// Stand-in for UniRx.Subject<T>: passes each message to every current observer; after an error or completion,
// later observers get that end at once.
using System;

namespace UniRx
{
    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly object gate = new object();
        private IObserver<T>[] observers = new IObserver<T>[0];
        private bool stopped;
        private Exception error;
        private bool disposed;

        public bool HasObservers { get { lock (gate) return observers.Length > 0; } }
        public bool IsDisposed { get { lock (gate) return disposed; } }

        public void OnNext(T value)
        {
            IObserver<T>[] current;
            lock (gate) { CheckDisposed(); if (stopped) return; current = observers; }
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
            lock (gate)
            {
                CheckDisposed();
                if (!stopped)
                {
                    observers = ArrayOps.Add(observers, observer);
                    return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
                }
                ex = error;
            }
            if (ex != null) observer.OnError(ex); else observer.OnCompleted();
            return Disposable.Empty;
        }

        public void Dispose()
        {
            lock (gate) { disposed = true; observers = new IObserver<T>[0]; }
        }

        private void CheckDisposed() { if (disposed) throw new ObjectDisposedException("Subject"); }
    }
}
