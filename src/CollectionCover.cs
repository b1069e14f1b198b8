/*
 * Displays a collection's description and cover image. Populate hides the whole object when there
 * is no cover URL, sets the description's text, margin and alignment, then shows the placeholder
 * and loads the cover asynchronously. loadedImageUrl records which URL the texture came from so
 * repopulating with the same URL returns early.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionCover : MonoBehaviour
{
    public Text Description;
    public RawImage CoverImage;
    public CollectionDetails Collection { get; private set; }
    private Texture placeholderImage;
    private string loadedImageUrl;

    void Awake()
    {
        // The texture set in the scene becomes the placeholder shown while loading or when a load
        // gives null.
        placeholderImage = CoverImage.texture;
    }

    public virtual void Populate(CollectionDetails collection, System.Action<bool> complete = null)
    {
        Collection = collection;

        // Hide 'this' if the collection has no cover image
        gameObject.SetActive(Collection.CoverUrl != null);
        
        // This also skips the description update; two null URLs match too, so a cover-less
        // collection returns here while loadedImageUrl is still null.
        if (loadedImageUrl == Collection.CoverUrl)
        {
            if (complete != null) complete(true);
            return; // already loaded
        }

        if (!string.IsNullOrEmpty(collection.Description))
        {
            Description.gameObject.SetActive(true);
            Description.text = collection.Description;

            // Shown title: centred with no margin; hidden title: left-aligned with a 120 margin.
            if (collection.ShowTitle)
            {
                UIUtils.SetLeftMargin(Description.transform, 0);
                Description.alignment = TextAnchor.MiddleCenter;
            }
            else
            {
                UIUtils.SetLeftMargin(Description.transform, 120);
                Description.alignment = TextAnchor.MiddleLeft;
            }
        }
        else
        {
            Description.gameObject.SetActive(false);
        }

        // Download the image
        CoverImage.texture = placeholderImage;
        loadedImageUrl = null;
        // The url is captured so a late load for an earlier collection is ignored.
        var url = Collection.CoverUrl;
        ProfileImageLoader.LoadImage(url, false, (tex) => {
            // Unity's destroyed-object check means a late callback after destruction touches
            // nothing and complete receives false.
            if (this != null && Collection.CoverUrl == url)
            {
                CoverImage.texture = tex ?? placeholderImage;
                loadedImageUrl = url;
            }
            if (complete != null)
                complete(this != null);
        });
    }
}
