// Stand-in for UniRx.IObservable<T> (UniRx's own .NET 3.5 form of the observable interface).
using System;

namespace UniRx
{
    public interface IObservable<out T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }
}
