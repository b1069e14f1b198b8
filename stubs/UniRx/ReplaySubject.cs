// Stand-in for UniRx.ReplaySubject<T>: keeps the last bufferSize values (all without a size) and replays them,
// then the end, to each new observer.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class ReplaySubject<T> : ISubject<T>, IDisposable
    {
        private readonly object gate = new object();
        private readonly int bufferSize;
        private readonly Queue<T> buffer = new Queue<T>();
        private IObserver<T>[] observers = new IObserver<T>[0];
        private bool stopped;
        private Exception error;
        private bool disposed;

        public ReplaySubject() : this(int.MaxValue) { }
        /// <summary>
        /// This stub has no window or scheduler overloads, so it trims values by count only and
        /// never by age, unlike UniRx's time-window constructors.
        /// </summary>
        public ReplaySubject(int bufferSize)
        {
            if (bufferSize < 0) throw new ArgumentOutOfRangeException("bufferSize");
            this.bufferSize = bufferSize;
        }

        public bool HasObservers { get { lock (gate) return observers.Length > 0; } }

        public void OnNext(T value)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                CheckDisposed();
                if (stopped) return;
                buffer.Enqueue(value);
                while (buffer.Count > bufferSize) buffer.Dequeue();
                current = observers;
            }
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
            T[] replay;
            bool ended;
            Exception ex;
            lock (gate)
            {
                CheckDisposed();
                replay = buffer.ToArray();
                ended = stopped; ex = error;
                if (!stopped) observers = ArrayOps.Add(observers, observer);
            }
            foreach (var v in replay) observer.OnNext(v);
            if (ended)
            {
                if (ex != null) observer.OnError(ex); else observer.OnCompleted();
                return Disposable.Empty;
            }
            return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
        }

        public void Dispose()
        {
            lock (gate) { disposed = true; observers = new IObserver<T>[0]; buffer.Clear(); }
        }

        private void CheckDisposed() { if (disposed) throw new ObjectDisposedException("ReplaySubject"); }
    }
}
