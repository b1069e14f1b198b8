// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
