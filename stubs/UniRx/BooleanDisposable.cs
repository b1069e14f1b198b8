// Stand-in for UniRx.BooleanDisposable: a flag set by Dispose.
namespace UniRx
{
    public sealed class BooleanDisposable : ICancelable
    {
        private volatile bool disposed;
        public bool IsDisposed { get { return disposed; } }
        public void Dispose() { disposed = true; }
    }
}
