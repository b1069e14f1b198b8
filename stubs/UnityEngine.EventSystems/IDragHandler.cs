// Stand-in for UnityEngine.EventSystems.IDragHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
