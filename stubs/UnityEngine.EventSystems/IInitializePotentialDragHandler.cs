// Stand-in for UnityEngine.EventSystems.IInitializePotentialDragHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }
}
