// Stand-in for Zenject's ITickable: called every frame from the context kernel's Update (for objects bound to it in a context's container).
namespace Zenject
{
    public interface ITickable
    {
        void Tick();
    }
}
