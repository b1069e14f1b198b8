// Stand-in for UnityEngine.UI.RawImage: a graphic showing a Texture; keeps its texture and UV rectangle.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { if (m_Texture != value) { m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture { get { return m_Texture; } }

        public override void SetNativeSize()
        {
            // Unity also rounds to whole pixels and sets anchorMax to anchorMin first; this stub
            // does neither.
            if (m_Texture != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }
}
