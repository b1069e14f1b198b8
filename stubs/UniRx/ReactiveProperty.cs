// Stand-in for UniRx.ReactiveProperty<T>: a value whose changes are pushed to observers; a new observer gets the
// current value at once. Setting an equal value notifies nobody (SetValueAndForceNotify always does).
// Made by ToReactiveProperty, it follows the source observable and has no value until the source gives one.
using System;
using System.Collections.Generic;

namespace UniRx
{
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        [NonSerialized] private readonly object gate = new object();
        [NonSerialized] private IObserver<T>[] observers = new IObserver<T>[0];
        [NonSerialized] private bool hasValue;
        [NonSerialized] private bool disposed;
        [NonSerialized] private IDisposable sourceConnection;
        private T value;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            hasValue = true;
        }

        // Follows the source observable, with no value until the source gives one.
        public ReactiveProperty(IObservable<T> source)
        {
            sourceConnection = source.Subscribe(new SourceObserver(this));
        }

        // ToReactiveProperty: follows the source (with no value until it gives one, unless an initial value is given).
        internal static ReactiveProperty<T> FromSource(IObservable<T> source, bool hasInitialValue, T initialValue)
        {
            var property = new ReactiveProperty<T>(initialValue);
            property.hasValue = hasInitialValue;
            property.sourceConnection = source.Subscribe(new SourceObserver(property));
            return property;
        }

        protected virtual IEqualityComparer<T> EqualityComparer { get { return EqualityComparer<T>.Default; } }

        public bool HasValue { get { return hasValue; } }

        public T Value
        {
            get { return value; }
            set
            {
                if (hasValue && EqualityComparer.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T newValue)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                value = newValue;
                hasValue = true;
                if (disposed) return;
                current = observers;
            }
            foreach (var o in current) o.OnNext(newValue);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            bool has;
            T current;
            lock (gate)
            {
                if (disposed) { observer.OnCompleted(); return Disposable.Empty; }
                observers = ArrayOps.Add(observers, observer);
                has = hasValue;
                current = value;
            }
            if (has) observer.OnNext(current);
            return Disposable.Create(() => { lock (gate) observers = ArrayOps.Remove(observers, observer); });
        }

        public void Dispose()
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
                current = observers;
                observers = new IObserver<T>[0];
            }
            if (sourceConnection != null) sourceConnection.Dispose();
            foreach (var o in current) o.OnCompleted();
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }

        private sealed class SourceObserver : IObserver<T>
        {
            private readonly ReactiveProperty<T> parent;
            public SourceObserver(ReactiveProperty<T> parent) { this.parent = parent; }
            public void OnNext(T value) { parent.Value = value; }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
