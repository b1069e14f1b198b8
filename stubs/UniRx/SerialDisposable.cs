// Stand-in for UniRx.SerialDisposable: holds one disposable; setting a new one disposes the old.
using System;

namespace UniRx
{
    public sealed class SerialDisposable : ICancelable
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
                IDisposable old = null;
                bool disposeValue;
                lock (gate)
                {
                    disposeValue = disposed;
                    if (!disposed) { old = current; current = value; }
                }
                if (old != null) old.Dispose();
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
