// Stand-in for UnityEngine.SpriteRenderer (the Unity engine's sprite drawing component): draws nothing here;
// keeps its sprite and colour.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer() { color = Color.white; }

        public Sprite sprite { get; set; }
        public Color color { get; set; }
    }
}
