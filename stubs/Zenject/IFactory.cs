// Stand-in for Zenject's IFactory<TValue>: something that makes a TValue.
namespace Zenject
{
    public interface IFactory<TValue>
    {
        TValue Create();
    }
}
