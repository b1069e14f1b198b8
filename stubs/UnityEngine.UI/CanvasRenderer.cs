// Stand-in for UnityEngine.CanvasRenderer: the renderer of a UI graphic; keeps its tint, alpha and material, draws nothing.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private Texture m_Texture;

        public bool cull { get; set; }
        public bool hasMoved { get { return false; } }
        public int materialCount { get; set; }
        public int absoluteDepth { get { return 0; } }
        public bool cullTransparentMesh { get; set; }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }

        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }

        public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
        public void SetMaterial(Material material, int index) { m_Material = material; }
        public Material GetMaterial() { return m_Material; }
        public void SetTexture(Texture texture) { m_Texture = texture; }

        /// <summary>
        /// The mesh is discarded here; Unity keeps it as the geometry the renderer draws.
        /// </summary>
        public void SetMesh(Mesh mesh) { }
        public void Clear() { m_Material = null; m_Texture = null; }
    }
}
