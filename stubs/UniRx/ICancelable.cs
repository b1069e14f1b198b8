// Stand-in for UniRx.ICancelable: a disposable that tells whether it was disposed.
using System;

namespace UniRx
{
    public interface ICancelable : IDisposable
    {
        bool IsDisposed { get; }
    }
}
