// Stand-in for UnityEngine.TrailRenderer (the Unity engine's motion trail component): a Renderer that draws nothing
// here; keeps the trail's lifetime in seconds (the engine's default, 5).
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        public TrailRenderer() { time = 5f; }

        public float time { get; set; }
    }
}
