// Stand-in for UnityEngine.UI.Graphic: the base of drawable UI elements; keeps its colour, material and raycast flag, builds its mesh on request and draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private bool m_VerticesDirty;
        private RectTransform m_RectTransform;
        private CanvasRenderer m_CanvasRenderer;

        public virtual Color color
        {
            get { return m_Color; }
            set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null) m_RectTransform = ComponentAsIs<RectTransform>();
                return m_RectTransform;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = ComponentAsIs<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        /// <summary>
        /// Always 0 in this stub, while in Unity it is the canvas renderer's absolute depth.
        /// </summary>
        public int depth { get { return 0; } }

        // A graphic without its own material draws with the canvas's default material, one shared by all (no shader is
        // loaded here; it keeps what is set on it, e.g. a texture).
        static Material defaultGraphicMaterial;
        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial ?? (defaultGraphicMaterial = new Material((Shader)null) { name = "Default UI Material" }); }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; SetMaterialDirty(); }
        }

        /// <summary>
        /// Returns the material unchanged, while Unity passes it through the object's
        /// IMaterialModifier components, such as masks.
        /// </summary>
        public virtual Material materialForRendering { get { return material; } }

        /// <summary>
        /// Null here, while Unity's Graphic gives the built-in white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Empty, unlike Unity, which queues a layout rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }

        // Nothing is drawn, so no canvas rebuild pass runs: the mesh is built only when Rebuild is called.
        public virtual void SetVerticesDirty()
        {
            m_VerticesDirty = true;
        }

        public virtual void SetMaterialDirty() { }

        public virtual void SetNativeSize() { }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update == CanvasUpdate.PreRender && m_VerticesDirty) { m_VerticesDirty = false; UpdateGeometry(); }
        }

        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
            {
                if (rectTransform != null) OnPopulateMesh(vh);
                // The filled VertexHelper is thrown away when disposed, while Unity fills a mesh
                // from it and hands it to the canvas renderer.
                foreach (var c in GetComponents<BaseMeshEffect>())
                    if (c.enabled) c.ModifyMesh(vh);
            }
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (rectTransform == null) return;
            Rect r = rectTransform.rect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Ignores the point and the camera and asks no ICanvasRaycastFilter on the object or
            // its parents, as Unity does.
            return isActiveAndEnabled && raycastTarget;
        }

        // The cross-fades set the renderer's tint at once (nothing is drawn).
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            Color cur = canvasRenderer.GetColor();
            if (!useRGB) { targetColor.r = cur.r; targetColor.g = cur.g; targetColor.b = cur.b; }
            if (!useAlpha) targetColor.a = cur.a;
            canvasRenderer.SetColor(targetColor);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetVerticesDirty();
        }
    }
}
