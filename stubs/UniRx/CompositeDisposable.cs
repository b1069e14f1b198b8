// Stand-in for UniRx.CompositeDisposable: a thread-safe collection of disposables disposed together;
// items added after Dispose are disposed at once.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx
{
    public sealed class CompositeDisposable : ICollection<IDisposable>, ICancelable
    {
        private readonly object gate = new object();
        private List<IDisposable> items;
        private bool disposed;

        public CompositeDisposable() { items = new List<IDisposable>(); }
        public CompositeDisposable(int capacity) { items = new List<IDisposable>(capacity); }
        public CompositeDisposable(params IDisposable[] disposables) { items = new List<IDisposable>(disposables); }
        public CompositeDisposable(IEnumerable<IDisposable> disposables) { items = new List<IDisposable>(disposables); }

        public bool IsDisposed { get { lock (gate) return disposed; } }
        public int Count { get { lock (gate) return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException("item");
            bool disposeNow;
            lock (gate)
            {
                disposeNow = disposed;
                if (!disposed) items.Add(item);
            }
            if (disposeNow) item.Dispose();
        }

        /// <summary>
        /// A null item gives false in this stub; UniRx throws ArgumentNullException, as it does in
        /// Contains, which here just searches for null.
        /// </summary>
        public bool Remove(IDisposable item)
        {
            bool removed;
            lock (gate) removed = !disposed && items.Remove(item);
            if (removed) item.Dispose();
            return removed;
        }

        public void Dispose()
        {
            IDisposable[] toDispose;
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
                toDispose = items.ToArray();
                items.Clear();
            }
            foreach (var d in toDispose) d.Dispose();
        }

        public void Clear()
        {
            IDisposable[] toDispose;
            lock (gate)
            {
                toDispose = items.ToArray();
                items.Clear();
            }
            foreach (var d in toDispose) d.Dispose();
        }

        public bool Contains(IDisposable item) { lock (gate) return items.Contains(item); }
        public void CopyTo(IDisposable[] array, int arrayIndex) { lock (gate) items.CopyTo(array, arrayIndex); }
        public IEnumerator<IDisposable> GetEnumerator() { lock (gate) return new List<IDisposable>(items).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
