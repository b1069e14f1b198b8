// Stand-in for Zenject's IInitializable: called once, after the context is installed, before the first Tick (for objects bound to it in a context's container).
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }
}
