// Stand-in for UnityEngine.TextMesh (the Unity engine's 3D text component): draws nothing here; keeps its text and look.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public TextMesh() { text = string.Empty; characterSize = 1f; color = Color.white; }

        public string text { get; set; }
        public float characterSize { get; set; }
        public Color color { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }
}
