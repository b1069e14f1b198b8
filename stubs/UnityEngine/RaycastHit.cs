// Stand-in for UnityEngine.RaycastHit (the Unity engine's 3D ray hit record): keeps the collider and point.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
    }
}
