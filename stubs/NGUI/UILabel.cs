// Stand-in for NGUI's UILabel: a widget holding a text and its font settings.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] private string mText = string.Empty;
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private Font mTrueTypeFont;

    public string text { get { return mText; } set { mText = value ?? string.Empty; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
    public Font trueTypeFont { get { return mTrueTypeFont; } set { mTrueTypeFont = value; } }
}
