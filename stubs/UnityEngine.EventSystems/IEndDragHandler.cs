// Stand-in for UnityEngine.EventSystems.IEndDragHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
