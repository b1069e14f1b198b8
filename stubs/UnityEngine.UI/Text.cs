// Stand-in for UnityEngine.UI.Text: a graphic holding a string and its font settings; sizes are estimated from the font size (no glyphs are laid out).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] protected string m_Text = string.Empty;

        private TextGenerator m_TextCache;

        // The layout cache of the current text (see TextGenerator: all characters count as generated).
        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null) m_TextCache = new TextGenerator();
                m_TextCache.Fill(m_Text);
                return m_TextCache;
            }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text != v) { m_Text = v; SetVerticesDirty(); SetLayoutDirty(); }
            }
        }

        public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; SetVerticesDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; SetVerticesDirty(); } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; SetVerticesDirty(); } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; SetVerticesDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; SetVerticesDirty(); } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }


        // Rough estimates: half the font size a character, the font size times the line spacing a line.
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in (m_Text ?? string.Empty).Split('\n'))
                    widest = Mathf.Max(widest, line.Length * m_FontSize * 0.5f);
                return widest;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                int lines = 1;
                string t = m_Text ?? string.Empty;
                for (int i = 0; i < t.Length; i++) if (t[i] == '\n') lines++;
                // Example: font size 14, line spacing 1, text "abcd\nab" in a 20-wide rect. The
                // newline gives 2 lines, preferredWidth is 4*14*0.5 = 28, and ceil(28/20) = 2, so
                // the height is 2*14*1 = 28. Unity lays the glyphs out with the font instead.
                if (m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null && rectTransform.rect.width > 0f)
                    lines = Mathf.Max(lines, Mathf.CeilToInt(preferredWidth / rectTransform.rect.width));
                return lines * m_FontSize * m_LineSpacing;
            }
        }

        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
    }
}
