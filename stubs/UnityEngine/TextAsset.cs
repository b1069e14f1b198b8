// Stand-in for UnityEngine.TextAsset (the Unity engine's text/binary file asset): keeps the file's bytes and text.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
        // For the engine's loaders (Resources): the raw bytes of a file.
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }

        public override string ToString() { return text; }
    }
}
