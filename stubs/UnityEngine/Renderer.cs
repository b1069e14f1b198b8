// Stand-in for UnityEngine.Renderer (the Unity engine's base of drawing components): nothing is drawn here.
// It keeps its enabled flag, sorting order and materials; as in the engine, reading material gives this
// renderer its own copy of the shared material (a blank material when none was assigned: missing art).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material m_Material;
        private bool m_OwnMaterial;

        public Renderer() { enabled = true; }

        public bool enabled { get; set; }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_OwnMaterial = false; }
        }

        public Material material
        {
            get
            {
                if (!m_OwnMaterial)
                {
                    m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null);
                    m_OwnMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_OwnMaterial = true; }
        }
    }
}
