// Stand-in for UnityEngine.Vector4 (the Unity engine's 4D float vector), computed for real.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Vector4, this stub has no arithmetic, ==, zero or one members.
    /// </summary>
    [Serializable]
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
    }
}
