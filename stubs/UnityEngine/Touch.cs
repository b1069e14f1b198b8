// Stand-in for UnityEngine.Touch (the Unity engine's touch record): keeps its values; Input reports no touches.
namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }
}
