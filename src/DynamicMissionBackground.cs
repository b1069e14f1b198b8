/*
 * Shows a given texture on a serialized RawImage, resets its tint to white, and sizes the image to
 * the texture's pixel width and height.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicMissionBackground : MonoBehaviour
{
    [SerializeField] private RawImage DownloadedImage;

    public void SetTexture(Texture2D texture)
    {
        DownloadedImage.texture = texture as Texture;
        DownloadedImage.color = Color.white;
        // A null texture clears the image but returns before resizing, so the previous size stays.
        if (texture == null)
        {
            return;
        }

        var Size = new Vector2(texture.width, texture.height);

        DownloadedImage.rectTransform.sizeDelta = Size;
    }
}
