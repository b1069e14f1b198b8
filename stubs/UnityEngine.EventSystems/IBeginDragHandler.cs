// Stand-in for UnityEngine.EventSystems.IBeginDragHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
