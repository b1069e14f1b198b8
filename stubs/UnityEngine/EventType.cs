// Stand-in for UnityEngine.EventType (the kinds of the Unity engine's GUI events): the kinds the game names,
// with the engine's numbers.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        KeyDown = 4,
        KeyUp = 5
    }
}
