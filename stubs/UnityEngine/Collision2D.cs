// Stand-in for UnityEngine.Collision2D (the Unity engine's 2D contact report): keeps the other object, its
// collider and the contact points. No physics runs here, so the engine never makes one.
namespace UnityEngine
{
    public class Collision2D
    {
        public GameObject gameObject { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public ContactPoint2D[] contacts { get; set; }
    }
}
