// Stand-in for UnityEngine.EventSystems.ISelectHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
