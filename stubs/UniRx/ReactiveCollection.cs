// Stand-in for UniRx.ReactiveCollection<T>: a list that reports its adds, removes and count changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        [NonSerialized] private Subject<CollectionAddEvent<T>> add;
        [NonSerialized] private Subject<CollectionRemoveEvent<T>> remove;
        [NonSerialized] private Subject<int> countChanged;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection)) { }

        /// <summary>
        /// SetItem is not overridden, so assigning to an index reports nothing here, unlike UniRx,
        /// which reports it through ObserveReplace.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (add != null) add.OnNext(new CollectionAddEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            if (remove != null) remove.OnNext(new CollectionRemoveEvent<T>(index, item));
            if (countChanged != null) countChanged.OnNext(Count);
        }

        /// <summary>
        /// Clearing reports only the count change in this stub, unlike UniRx, which also sends a
        /// Unit through ObserveReset.
        /// </summary>
        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0 && countChanged != null) countChanged.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd()
        {
            return add ?? (add = new Subject<CollectionAddEvent<T>>());
        }

        public IObservable<CollectionRemoveEvent<T>> ObserveRemove()
        {
            return remove ?? (remove = new Subject<CollectionRemoveEvent<T>>());
        }

        // With notifyCurrentCount, a new observer first gets the count now.
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var changes = countChanged ?? (countChanged = new Subject<int>());
            if (!notifyCurrentCount) return changes;
            return Observable.Defer(() => changes.StartWith(Count));
        }

        public void Dispose()
        {
            if (add != null) add.OnCompleted();
            if (remove != null) remove.OnCompleted();
            if (countChanged != null) countChanged.OnCompleted();
        }
    }
}
