// Stand-in for NGUI's UIPanel: groups widgets; keeps its alpha and depth (nothing is drawn).
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
}
