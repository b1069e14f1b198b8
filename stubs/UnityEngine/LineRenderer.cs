// Stand-in for UnityEngine.LineRenderer (the Unity engine's polyline drawing component): draws nothing here;
// keeps its points, widths and colours.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the points in an array that positionCount resizes, keeping the leading points and
    /// clamping a negative count to zero; it starts with two points at zero.
    /// </summary>
    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public LineRenderer()
        {
            startWidth = endWidth = 1f;
            startColor = endColor = Color.white;
            useWorldSpace = true;
        }

        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public bool useWorldSpace { get; set; }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                var resized = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, resized, Math.Min(m_Positions.Length, resized.Length));
                m_Positions = resized;
            }
        }

        public void SetVertexCount(int count) { positionCount = count; }

        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("LineRenderer position index out of bounds");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) { return m_Positions[index]; }
    }
}
