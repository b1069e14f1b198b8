/*
 * One tile in a collection grid or paged list: it shows a collection's image and title and runs an
 * action when tapped. Initialize takes the image size and click behaviour from the parent grid
 * when one is set. It shows a fallback texture at once and swaps in the downloaded image when it
 * arrives. Every tap goes through OnButtonClick, which sends users on a dummy profile to account
 * creation instead of running the action.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CollectionGridItem : PagedListRow<CollectionEntry>
{
    public const string CollectionReferenceIdMySongs = "mysongs";

    const float SelectionTweenDistance = 0.3f;
    const float SelectionTweenDuration = 0.2f;

    [SerializeField] GameObject selectionObject;

    [SerializeField] Image checkmarkImage;

    [SerializeField] Button button;
    [SerializeField] Text labelText;
    [SerializeField] RawImage rawImage;

    public string CollectionId;

    public string ReferenceId { get; set; }
    public CollectionGrid ParentGrid { get; set; }

    public string Label
    {
        set
        {
            if (labelText != null)
            {
                labelText.text = value;
            }
        }
    }

    public override void Initialize(CollectionEntry item)
    {
        var details = item.Details;

        var size = CollectionSize.Small;
        var showTitle = false;
        if (!string.IsNullOrEmpty(details.ReferenceId))
        {
            ReferenceId = details.ReferenceId;
        }

        // Without a parent grid the tile defaults to a small image and normal click behaviour;
        // CollectionGrid assigns ParentGrid before calling Initialize.
        if (ParentGrid != null)
        {
            size = ParentGrid.CollectionGroup.DisplayType;
            showTitle = ParentGrid.IsSelectionGrid;
        }

        var imageUrl = size == CollectionSize.Small
            ? details.ThumbUrl
            : details.FeaturedUrl;

        var fallbackTexture = SingletonBehaviour<TextureHelper>.Instance.GetCollectionTexture(size);
        Action linkAction;
        if (showTitle)
        {
            linkAction = () => ParentGrid.SelectCollection(details);
        }
        else if (details.CollectionType == CollectionType.Link)
        {
            linkAction = () => DeepLinkCallback(details);
        }
        else
        {
            linkAction = () => CollectionMenuPage.Show(details);
        }

        ProfileImageLoader.LoadImage(imageUrl, false, texture =>
        {
            // The tile may be destroyed, for example by CollectionGrid.Clear, before the download
            // finishes; Unity's null comparison catches that case.
            if (this != null && texture != null)
            {
                rawImage.texture = texture;

                // Titles that the collection hides are cleared only once an image loads, so the
                // label stays visible if the download fails.
                if (!details.ShowTitle)
                {
                    labelText.text = string.Empty;
                }
            }
        }, false);

        Setup(details.Id, linkAction, fallbackTexture, details.Title);
    }

    public void InitializeLink(Action linkAction)
    {
        if (button != null)
        {
            button.onClick.AddListener(() => OnButtonClick(linkAction));
        }
    }

    public void EnterCollection()
    {
        button.onClick.Invoke();
    }

    public void SetItemSelected(bool on)
    {
        selectionObject.SetActive(on);

        if (on)
        {
            // Punches the checkmark by 0.3 in x and y for 0.2 seconds with one vibration.
            checkmarkImage.GetComponent<RectTransform>().DOPunchScale(new Vector3(SelectionTweenDistance, SelectionTweenDistance, 1f), SelectionTweenDuration, 1);
        }
    }

    void Setup(string id, Action linkAction, Texture image, string label = null)
    {
        CollectionId = id;

        gameObject.name = id;

        labelText.text = label ?? id;

        rawImage.texture = image;

        if (button != null)
        {
            button.onClick.AddListener(() => OnButtonClick(linkAction));
        }
    }

    void OnButtonClick(Action linkAction)
    {
        // A dummy profile gets the sign-up page with the action passed along, instead of running
        // the action now.
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            AnalyticsManager.Track("Search Collection", null);
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(linkAction);
        }
        else
        {
            linkAction();
        }
    }

    void DeepLinkCallback(CollectionDetails collection)
    {
        DeepLinkManager.Open(collection.LinkTarget, DeepLinkSource.None);
    }
}
