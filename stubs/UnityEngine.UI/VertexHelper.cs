// Stand-in for UnityEngine.UI.VertexHelper: a list of UI vertices and triangle indices that mesh code fills and reads (never drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Verts = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public VertexHelper() { }

        /// <summary>
        /// The mesh argument is ignored, so the helper starts empty. Unity starts from that mesh's
        /// vertices and triangles.
        /// </summary>
        public VertexHelper(Mesh m) { }

        public int currentVertCount { get { return m_Verts.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void Clear()
        {
            m_Verts.Clear();
            m_Indices.Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Verts[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Verts[i] = vertex;
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddVert(UIVertex v)
        {
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = m_Verts.Count;
            for (int i = 0; i < 4; i++) m_Verts.Add(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = m_Verts.Count;
            m_Verts.AddRange(verts);
            if (indices != null) foreach (int i in indices) m_Indices.Add(start + i);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = m_Verts.Count;
            m_Verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) m_Indices.Add(start + i);
        }

        // The mesh as a triangle list: three vertices for each triangle.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }

        /// <summary>
        /// This stub writes nothing. Unity fills the mesh with these vertices and triangle indices.
        /// </summary>
        public void FillMesh(Mesh mesh) { }
    }
}
