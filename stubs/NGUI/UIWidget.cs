// Stand-in for NGUI's UIWidget: a drawable NGUI element; keeps its colour, size and depth (nothing is drawn).
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected Material mMat;

    public Color color { get { return mColor; } set { mColor = value; } }

    public override float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    /// <summary>
    /// Width and height are only kept at zero or above. NGUI's UIWidget clamps them to its minimum
    /// width and height.
    /// </summary>
    public int width { get { return mWidth; } set { mWidth = Mathf.Max(0, value); } }
    public int height { get { return mHeight; } set { mHeight = Mathf.Max(0, value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    public virtual Material material { get { return mMat; } set { mMat = value; } }
    public virtual Texture mainTexture { get { return mMat != null ? mMat.mainTexture : null; } set { } }

    public virtual void MarkAsChanged() { }
}
