// Stand-in for UniRx.IProgress<T> (UniRx's own .NET 3.5 progress interface).
namespace UniRx
{
    public interface IProgress<in T>
    {
        void Report(T value);
    }
}
