// Stand-in for UnityEngine.EventSystems.IDropHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
