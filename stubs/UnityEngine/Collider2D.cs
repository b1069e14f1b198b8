// Stand-in for UnityEngine.Collider2D (the Unity engine's 2D physics shape): there is no physics world here; it is
// a Behaviour that keeps its settings.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
    }
}
