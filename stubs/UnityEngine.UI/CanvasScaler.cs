// Stand-in for UnityEngine.UI.CanvasScaler: keeps its scale mode, reference resolution and match value; sets its Canvas's scaleFactor from the screen size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        private Canvas m_Canvas;

        /// <summary>
        /// There is no OnDisable here, so the Canvas keeps the last scale factor after this is
        /// disabled; Unity resets it to 1 and the reference pixels per unit to 100.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = ComponentAsIs<Canvas>();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        // Sets the Canvas's scale factor from the screen size, as the scale mode says.
        protected virtual void Handle()
        {
            if (m_Canvas == null) m_Canvas = ComponentAsIs<Canvas>();
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            // A world-space canvas goes through the chosen mode here; Unity handles it apart,
            // using the dynamic pixels per unit as its scale factor.
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(m_ScaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            float f = 1f;
            if (m_ReferenceResolution.x > 0f && m_ReferenceResolution.y > 0f)
            {
                float w = Mathf.Log(Screen.width / m_ReferenceResolution.x, 2f);
                float h = Mathf.Log(Screen.height / m_ReferenceResolution.y, 2f);
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.Expand: f = Mathf.Min(Screen.width / m_ReferenceResolution.x, Screen.height / m_ReferenceResolution.y); break;
                    case ScreenMatchMode.Shrink: f = Mathf.Max(Screen.width / m_ReferenceResolution.x, Screen.height / m_ReferenceResolution.y); break;
                    default: f = Mathf.Pow(2f, Mathf.Lerp(w, h, m_MatchWidthOrHeight)); break;
                }
            }
            SetScaleFactor(f);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        // No physical screen here: treated as constant pixel size.
        protected virtual void HandleConstantPhysicalSize()
        {
            HandleConstantPixelSize();
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            if (m_Canvas != null) m_Canvas.scaleFactor = scaleFactor;
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }
}
