// Stand-in for UnityEngine.ContactPoint2D (one contact of the Unity engine's 2D collision report): keeps its point
// and surface normal.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }
}
