// Stand-in for UnityEngine.EventSystems.IScrollHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
