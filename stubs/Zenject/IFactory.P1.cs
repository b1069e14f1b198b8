// Stand-in for Zenject's IFactory<TParam1, TValue>: something that makes a TValue from one argument.
namespace Zenject
{
    public interface IFactory<TParam1, TValue>
    {
        TValue Create(TParam1 param);
    }
}
