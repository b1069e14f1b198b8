// Stand-in for UnityEngine.UI.AspectRatioFitter: keeps its aspect mode and ratio; with a width- or height-controlled mode it sets the other side of its RectTransform.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; Apply(); } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Apply(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        private void Apply()
        {
            var rt = transform as RectTransform;
            if (!isActiveAndEnabled || rt == null || m_AspectRatio <= 0f) return;
            Vector2 size = rt.sizeDelta;
            // FitInParent and EnvelopeParent leave the size unchanged here; Unity sizes the rect
            // to fit inside or cover its parent in those modes.
            if (m_AspectMode == AspectMode.WidthControlsHeight) rt.sizeDelta = new Vector2(size.x, rt.rect.width / m_AspectRatio);
            else if (m_AspectMode == AspectMode.HeightControlsWidth) rt.sizeDelta = new Vector2(rt.rect.height * m_AspectRatio, size.y);
        }

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
