// Stand-in for UnityEngine.Rigidbody2D (the Unity engine's 2D physics body): there is no physics simulation here,
// so the body does not move; it keeps its velocity and settings, and a force changes the velocity as an impulse
// over one fixed step of a unit mass.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private const float FixedStep = 0.02f; // the engine's default fixed time step

        public Rigidbody2D() { gravityScale = 1f; }

        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; }
        public bool isKinematic { get; set; }

        public void AddForce(Vector2 force)
        {
            if (isKinematic) return;
            velocity += force * FixedStep;
        }
    }
}
