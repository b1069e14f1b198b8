// Stand-in for UnityEngine.EventSystems.IDeselectHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
