/*
 * Shows a collection's cover image fetched through the thumbnail fetcher. The prefab's original
 * texture is used as a placeholder while loading or when no image comes back. The last loaded URL
 * is remembered, so repeated calls for the same cover finish at once without fetching.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectionCover : MonoBehaviour
{
    public RawImage coverImage;

    public ContentCollection Collection { get; private set; }

    private Texture placeholderImage;
    private string loadedImageUrl;

    private void Awake()
    {
        placeholderImage = coverImage.texture;
    }

    public virtual void Populate(ContentCollection collection, Action<bool> callback = null)
    {
        Collection = collection;
        // A null cover URL hides the whole cover; since loadedImageUrl starts null, the first such
        // call also reports success without fetching.
        gameObject.SetActive(Collection.CoverUrl != null);

        if (loadedImageUrl == Collection.CoverUrl)
        {
            if (callback != null)
            {
                callback(true);
            }

            return;
        }

        coverImage.texture = placeholderImage;
        loadedImageUrl = null;

        var imageUrl = Collection.CoverUrl;

        VideoThumbnailFetcher.GetThumbnailForYoutubeUrl(imageUrl, false,
            texture =>
            {
                // A late result is ignored if the component was destroyed or its collection
                // changed to another cover meanwhile; the callback gets false only when destroyed.
                if (this != null && Collection.CoverUrl == imageUrl)
                {
                    coverImage.texture = texture ?? placeholderImage;
                    loadedImageUrl = imageUrl;
                }

                if (callback != null)
                {
                    callback(this != null);
                }
            });
    }
}
