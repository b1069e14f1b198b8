// Stand-in for UnityEngine.Mesh (the Unity engine's geometry asset): no rendering here; it keeps the vertex,
// index, uv, normal and colour arrays set on it.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
        public int vertexCount { get { return m_Vertices.Length; } }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Vector3[] normals { get; set; }
        public Color32[] colors32 { get; set; }

        public void RecalculateBounds() { }
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
    }
}
