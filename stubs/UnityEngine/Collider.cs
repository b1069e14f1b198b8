// Stand-in for UnityEngine.Collider (the Unity engine's 3D physics shape): there is no physics world here; it keeps
// its enabled flag.
namespace UnityEngine
{
    public class Collider : Component
    {
        public Collider() { enabled = true; }

        public bool enabled { get; set; }
    }
}
