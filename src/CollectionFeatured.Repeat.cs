/*
 * Extends the cover with a title, a description and a featured image loaded from the collection's
 * FeaturedUrl.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CollectionFeatured : CollectionCover
{
    public Text title;
    public Text description;
    public RawImage featuredImage;

    public override void Populate(ContentCollection collection, Action<bool> callback = null)
    {
        base.Populate(collection, callback);

        title.text = Collection.Title;
        description.text = Collection.Description;

        // The featured image stays hidden until its fetch returns, and is then shown with whatever
        // texture arrived unless the component was destroyed.
        featuredImage.gameObject.SetActive(false);

        VideoThumbnailFetcher.GetThumbnailForYoutubeUrl(Collection.FeaturedUrl, false, texture =>
        {
            if (this != null)
            {
                featuredImage.texture = texture;
                featuredImage.gameObject.SetActive(true);
            }
        });
    }

    public void ShowCollection()
    {
        CollectionMenuPage.Show(Collection);
    }
}
