// Stand-in for NGUI's UI2DSprite: a widget showing a Unity Sprite.
using UnityEngine;

public class UI2DSprite : UIWidget
{
    [SerializeField] private Sprite mSprite;

    public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }

    public override Texture mainTexture { get { return mSprite != null ? mSprite.texture : null; } set { } }
}
