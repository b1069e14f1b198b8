// Stand-in for UnityEngine.Event (the Unity engine's GUI input event): there are no input devices here, so the
// engine makes none; an event keeps its type and typed character.
namespace UnityEngine
{
    public class Event
    {
        public EventType type { get; set; }
        public char character { get; set; }
    }
}
