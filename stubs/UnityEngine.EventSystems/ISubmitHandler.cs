// Stand-in for UnityEngine.EventSystems.ISubmitHandler: implemented by components that take this event.
namespace UnityEngine.EventSystems
{
    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
