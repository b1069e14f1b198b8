// Stand-in for UniRx.ISubject<T>: both observer and observable.
namespace UniRx
{
    public interface ISubject<T> : IObserver<T>, IObservable<T>
    {
    }
}
