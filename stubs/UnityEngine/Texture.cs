// Stand-in for UnityEngine.Texture (the Unity engine's base of image assets): keeps size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public Texture() { filterMode = FilterMode.Bilinear; }
    }
}
