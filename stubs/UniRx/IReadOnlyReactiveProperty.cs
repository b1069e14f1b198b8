// Stand-in for UniRx.IReadOnlyReactiveProperty<T>: a current value that is also the stream of its changes.
namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }
}
