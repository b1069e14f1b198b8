// Stand-in for UnityEngine.MeshFilter (the Unity engine's holder of a renderer's mesh): keeps its mesh; as in the
// engine, reading mesh gives this filter its own copy of the shared mesh (a new empty mesh when there is none).
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_OwnMesh;

        public Mesh mesh
        {
            get
            {
                if (!m_OwnMesh)
                {
                    Mesh copy = new Mesh();
                    if (m_Mesh != null)
                    {
                        copy.vertices = m_Mesh.vertices;
                        copy.triangles = m_Mesh.triangles;
                        copy.uv = m_Mesh.uv;
                        copy.normals = m_Mesh.normals;
                        copy.colors32 = m_Mesh.colors32;
                    }
                    m_Mesh = copy;
                    m_OwnMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_OwnMesh = true; }
        }
    }
}
