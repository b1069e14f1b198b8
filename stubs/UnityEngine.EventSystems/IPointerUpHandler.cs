// Stand-in for UnityEngine.EventSystems.IPointerUpHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
