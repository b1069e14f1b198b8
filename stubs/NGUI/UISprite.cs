// Stand-in for NGUI's UISprite: a widget showing a named sprite of an atlas; keeps the name and fill amount.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] private string mSpriteName;
    [SerializeField] private float mFillAmount = 1f;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}
