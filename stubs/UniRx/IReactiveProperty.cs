// Stand-in for UniRx.IReactiveProperty<T>: a settable reactive value.
namespace UniRx
{
    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }
}
