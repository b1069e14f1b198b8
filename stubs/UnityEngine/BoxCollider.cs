// Stand-in for UnityEngine.BoxCollider (the Unity engine's 3D box physics shape): keeps its centre and size.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public BoxCollider() { size = Vector3.one; }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }
}
