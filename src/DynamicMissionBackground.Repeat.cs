/*
 * Shows a texture on a raw image with a white tint and, for a non-null texture, resizes the image
 * to the texture's pixel size.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DynamicMissionBackground : MonoBehaviour
{
    [SerializeField] private RawImage DownloadedImage;

    public void SetTexture(Texture2D texture)
    {
        DownloadedImage.texture = texture;
        DownloadedImage.color = Color.white;
        // A null texture keeps the image's previous size.
        if (texture == null)
            return;

        var size = new Vector2(texture.width, texture.height);
        DownloadedImage.rectTransform.sizeDelta = size;
    }
}
