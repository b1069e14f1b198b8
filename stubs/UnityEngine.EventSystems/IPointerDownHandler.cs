// Stand-in for UnityEngine.EventSystems.IPointerDownHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
