/*
 * RawImage cropping and texture validity helpers.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RawImageExtensions
{
    public static void CropToFit(this RawImage image)
    {
        CropToFit(image, image.rectTransform);
    }
    
    /// <summary>
    /// Keeps full UV width and sets UV height to texture aspect over viewport aspect, with a y
    /// offset from the aspect mismatch; zero-sized textures or rects divide by zero.
    /// </summary>
    public static void CropToFit(this RawImage image, RectTransform viewPort)
    {
        var r = (float)image.texture.width / (float)image.texture.height;
        var rt = viewPort.rect.width / viewPort.rect.height;
        var scale = viewPort.rect.width / r - viewPort.rect.height;
        image.uvRect = new Rect(0, (0.5f) *r*scale/viewPort.rect.width, 1, r / rt);
    }

    public static bool IsValid(this Texture2D texture)
    {
        return texture != null && texture.height > 0 && texture.width > 0;
    }
}
