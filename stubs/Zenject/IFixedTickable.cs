// Stand-in for Zenject's IFixedTickable: called from the context kernel's FixedUpdate (for objects bound to it in a context's container).
namespace Zenject
{
    public interface IFixedTickable
    {
        void FixedTick();
    }
}
