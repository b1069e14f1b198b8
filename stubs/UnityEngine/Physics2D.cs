// Stand-in for UnityEngine.Physics2D (the Unity engine's 2D physics settings and queries): there is no physics
// world here, so a ray hits nothing; the gravity setting keeps its value (the engine's default, 9.81 down).
namespace UnityEngine
{
    public static class Physics2D
    {
        private static Vector2 s_Gravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
    }
}
