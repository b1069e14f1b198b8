// Stand-in for UniRx.IObserver<T> (UniRx's own .NET 3.5 form of the observer interface).
using System;

namespace UniRx
{
    public interface IObserver<in T>
    {
        void OnNext(T value);
        void OnError(Exception error);
        void OnCompleted();
    }
}
