/*
 * Loads a remote image into a RawImage, showing the placeholder captured in Awake while loading
 * and skipping reloads of the same URL, then sets uvRect to crop the image vertically around its
 * centre.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
public class ResponsiveCover : MonoBehaviour
{
    public RawImage CoverImage;

    private Texture placeholderImage;
    private string loadedImageUrl;

    private void Awake()
    {
        placeholderImage = CoverImage.texture;
    }

    public virtual void Populate(string imageUrl, System.Action<bool> onComplete = null)
    {
        if(imageUrl == loadedImageUrl)
        {
            if(onComplete != null)
            {
                onComplete(true);
            }
            return;
        }

        CoverImage.texture = placeholderImage;
        ProfileImageLoader.LoadImage(imageUrl, false, texture =>
        {
            // Unity's overloaded null check skips the UI work after destruction, and onComplete
            // then receives false.
            if(this != null)
            {
                CoverImage.texture = texture ?? placeholderImage;
                // The URL is recorded even when loading failed and the placeholder is shown, so
                // later calls with it skip loading.
                loadedImageUrl = imageUrl;
                var ratio = (float) CoverImage.texture.width / CoverImage.texture.height;
                var imageSpare = (CoverImage.rectTransform.rect.width / ratio) - CoverImage.rectTransform.rect.height;
                // Example: a 1000x1000 texture in a 200x100 rect gives ratio 1, spare 100, y 0.25
                // and height 0.5, showing the middle half.
                CoverImage.uvRect = new Rect(0, 0.5f * ratio * imageSpare / CoverImage.rectTransform.rect.width, 1, ratio / (CoverImage.rectTransform.rect.width / CoverImage.rectTransform.rect.height));
            }

            if(onComplete != null)
            {
                onComplete(this != null);
            }
        });
    }
}
