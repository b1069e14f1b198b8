// Stand-in for UnityEngine.UI.MaskableGraphic: a Graphic that a Mask or RectMask2D may clip (no clipping is drawn here).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set { m_Maskable = value; }
        }

        public virtual void SetClipRect(Rect clipRect, bool validRect) { }

        public virtual void RecalculateClipping() { }

        public virtual void RecalculateMasking() { }
    }
}
