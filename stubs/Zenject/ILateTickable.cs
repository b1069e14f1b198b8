// Stand-in for Zenject's ILateTickable: called every frame from the context kernel's LateUpdate (for objects bound to it in a context's container).
namespace Zenject
{
    public interface ILateTickable
    {
        void LateTick();
    }
}
