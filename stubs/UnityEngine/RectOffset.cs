// Stand-in for UnityEngine.RectOffset (the Unity engine's padding/margin record): keeps its four values.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        /// <summary>
        /// Plain public fields here; Unity exposes these four as properties.
        /// </summary>
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }
}
