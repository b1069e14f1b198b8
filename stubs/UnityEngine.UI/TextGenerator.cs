// Stand-in for UnityEngine.TextGenerator (the text layout cache of a UI Text): nothing is laid out, so every character counts as
// generated, plus the one end-of-text character the engine adds.
namespace UnityEngine
{
    public sealed class TextGenerator
    {
        private int m_CharacterCount;
        private int m_LineCount;

        internal void Fill(string text)
        {
            string t = text ?? string.Empty;
            m_CharacterCount = t.Length + 1;
            m_LineCount = 1;
            foreach (char c in t) if (c == '\n') m_LineCount++;
        }

        public int characterCount { get { return m_CharacterCount; } }
        public int characterCountVisible { get { return m_CharacterCount - 1; } }
        public int lineCount { get { return m_LineCount; } }
    }
}
