// Stand-in for UniRx.IConnectableObservable<T>: an observable shared through a subject once Connect is called.
using System;

namespace UniRx
{
    public interface IConnectableObservable<out T> : IObservable<T>
    {
        IDisposable Connect();
    }
}
