// Stand-in for NGUI's UITexture: a widget showing a Texture.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] private Texture mTexture;

    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
