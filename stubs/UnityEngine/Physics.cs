// Stand-in for UnityEngine.Physics (the Unity engine's 3D physics queries): there is no physics world here,
// so a ray hits nothing.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
