// Stand-in for UniRx.ReadOnlyReactiveProperty<T>: follows a source observable from construction, keeps its latest
// value, passes on changes only (unless made with distinctUntilChanged false), and gives the latest value to each
// new observer.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        private readonly object gate = new object();
        private readonly bool distinctUntilChanged = true;
        private IObserver<T>[] observers = new IObserver<T>[0];
        private T value;
        private bool hasValue;
        private bool stopped;
        private Exception error;
        private readonly IDisposable sourceConnection;

        public ReadOnlyReactiveProperty(IObservable<T> source) : this(source, true) { }

        public ReadOnlyReactiveProperty(IObservable<T> source, bool distinctUntilChanged)
        {
            this.distinctUntilChanged = distinctUntilChanged;
            sourceConnection = source.Subscribe(new SourceObserver(this));
        }

        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue) : this(source, initialValue, true) { }

        public ReadOnlyReactiveProperty(IObservable<T> source, T initialValue, bool distinctUntilChanged)
        {
            this.distinctUntilChanged = distinctUntilChanged;
            value = initialValue;
            hasValue = true;
            sourceConnection = source.Subscribe(new SourceObserver(this));
        }

        public T Value { get { return value; } }
        public bool HasValue { get { return hasValue; } }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            bool has, ended;
            T current;
            Exception ex;
            lock (gate)
            {
                has = hasValue; current = value; ended = stopped; ex = error;
                if (!stopped) observers = ArrayOps.Add(observers, observer);
            }
            // After an error, this stub still sends a late observer the last value before the
            // error, unlike UniRx, which sends such an observer the error alone.
            if (has) observer.OnNext(current);
            if (ended)
            {
                if (ex != null) observer.OnError(ex); else observer.OnCompleted();
                return Disposable.Empty;
            }
            return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
        }

        public void Dispose()
        {
            if (sourceConnection != null) sourceConnection.Dispose();
            End(null);
        }

        private void Push(T newValue)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (stopped) return;
                if (distinctUntilChanged && hasValue && EqualityComparer<T>.Default.Equals(value, newValue)) return;
                value = newValue;
                hasValue = true;
                current = observers;
            }
            foreach (var o in current) o.OnNext(newValue);
        }

        private void End(Exception ex)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (stopped) return;
                stopped = true; error = ex; current = observers; observers = new IObserver<T>[0];
            }
            foreach (var o in current)
            {
                if (ex != null) o.OnError(ex); else o.OnCompleted();
            }
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }

        private sealed class SourceObserver : IObserver<T>
        {
            private readonly ReadOnlyReactiveProperty<T> parent;
            public SourceObserver(ReadOnlyReactiveProperty<T> parent) { this.parent = parent; }
            public void OnNext(T value) { parent.Push(value); }
            public void OnError(Exception error) { parent.End(error); }
            public void OnCompleted() { parent.End(null); }
        }
    }
}
