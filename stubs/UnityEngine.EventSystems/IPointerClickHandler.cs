// Stand-in for UnityEngine.EventSystems.IPointerClickHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
