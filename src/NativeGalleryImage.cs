/*
 * RawImage base for showing a picture chosen from the device gallery. A file path is read as
 * bytes, decoded into a texture, and handed to the overridable SetTexture.
 */
using BestHTTP;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class NativeGalleryImage : RawImage
{
    /// <summary>
    /// In PIXELS
    /// </summary>
    const int TargetImageSize = 512;

    public RectTransform PopoverOrigin;

    public virtual void GetGalleryImage()
    {
    }

    /// <summary>
    /// returns a factor for which: F * min(siz) = TargetImageSize
    /// </summary>
    protected static Vector2 GetProportionalSize(Vector2 siz)
    {
        float f1 = Mathf.Min(siz.x, siz.y);
        // Example: 1024x768 gives factor 512/768, about 0.667, so the result is about 683x512.
        float factor = TargetImageSize / f1;
        return new Vector2(siz.x * factor, siz.y * factor);
    }

    protected static Texture2D MakeTexture(byte[] bytes)
    {
        Texture2D tex = new Texture2D(0, 0);
        tex.LoadImage(bytes);
        return tex;
    }

    private void ReadImage(string path)
    {
        byte[] data = File.ReadAllBytes(path);
        Texture2D tex = MakeTexture(data);
        SetTexture(tex, path);
    }

    protected virtual void SetTexture(Texture2D tex, string path)
    {
        texture = tex;
    }
}
