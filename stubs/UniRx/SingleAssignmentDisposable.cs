// Stand-in for UniRx.SingleAssignmentDisposable: set once; disposing before the set disposes the value when it comes.
using System;

namespace UniRx
{
    public sealed class SingleAssignmentDisposable : ICancelable
    {
        private readonly object gate = new object();
        private IDisposable current;
        private bool disposed;

        public bool IsDisposed { get { lock (gate) return disposed; } }

        public IDisposable Disposable
        {
            get { lock (gate) return current; }
            set
            {
                bool disposeValue;
                lock (gate)
                {
                    if (current != null) throw new InvalidOperationException("Disposable is already set");
                    disposeValue = disposed;
                    if (!disposed) current = value;
                }
                if (disposeValue && value != null) value.Dispose();
            }
        }

        public void Dispose()
        {
            IDisposable old;
            lock (gate)
            {
                if (disposed) return;
                disposed = true;
                old = current;
                current = null;
            }
            if (old != null) old.Dispose();
        }
    }
}
