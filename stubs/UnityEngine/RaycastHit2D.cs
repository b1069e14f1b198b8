// Stand-in for UnityEngine.RaycastHit2D (the Unity engine's 2D ray hit record): keeps the collider and point.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
    }
}
