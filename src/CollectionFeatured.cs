/*
 * Extends the cover with a title, a description and a separate featured image that stays hidden
 * until its own load returns. ShowCollection opens the collection page for the stored collection.
 */
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// At the top of the collections list there's a big featured collection.
/// </summary>
public class CollectionFeatured : CollectionCover
{
    public Text title;
    public Text description;
    public RawImage featuredImage;

    public override void Populate(CollectionDetails collection, System.Action<bool> complete = null)
    {
        // Even when the base returns early or deactivates the object, the texts and the featured
        // load below still run.
        base.Populate(collection, complete);

        title.text = Collection.Title;
        description.text = Collection.Description;
        featuredImage.gameObject.SetActive(false);

        ProfileImageLoader.LoadImage(Collection.FeaturedUrl, false, (tex) => {
            if (this != null)
            {
                featuredImage.texture = tex;
                featuredImage.gameObject.SetActive(true);
            }
        });
    }

    public void ShowCollection()
    {
        CollectionMenuPage.Show(Collection);
    }
}
