// Stand-in for UnityEngine.BoxCollider2D (the Unity engine's 2D box physics shape): keeps its size.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public BoxCollider2D() { size = Vector2.one; }

        public Vector2 size { get; set; }
    }
}
