// Stand-in for UnityEngine.EventSystems.IPointerExitHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
