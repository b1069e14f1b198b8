/*
 * Fills one cell of a paged collection grid. It picks thumbnail or featured artwork from the
 * parent grid's display type, shows a placeholder texture for that type at once, and puts in the
 * downloaded image when the asynchronous load returns. A click runs one of three actions chosen
 * here: selecting the collection in a selection grid, following a link collection's target, or
 * opening the collection's menu page. ParentGrid must be set before Initialize, or the cell falls
 * back to Small display and ordinary click behaviour.
 */
using System;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class CollectionGridItem : PagedListRow<Collection>
{
    private const float SelectionTweenDistance = 0.3f;
    private const float SelectionTweenDuration = 0.2f;

    public string CollectionId;

    public Text text;

    public RawImage rawImage;

    public GameObject TitleImage;

    [SerializeField]
    private GameObject selectionObject;

    [SerializeField]
    private Image checkmarkImage;

    [SerializeField]
    private Button button;

    public CollectionGrid ParentGrid { get; set; }

    public override void Initialize(Collection collection)
    {
        CollectionDetails det = collection.Details;
        CollectionDisplayType collectionDisplayType = CollectionDisplayType.Small;
        bool flag = false;
        if (ParentGrid != null)
        {
            collectionDisplayType = ParentGrid.CollectionGroup.DisplayType;
            flag = ParentGrid.IsSelectionGrid;
        }
        // Only the display type whose value is zero uses ThumbUrl; every other type uses
        // FeaturedUrl.
        string imageUrl = ((collectionDisplayType != 0) ? det.FeaturedUrl : det.ThumbUrl);
        Texture2D texture = SingletonBehaviour<TextureHelper>.Instance.GetCollectionTexture(collectionDisplayType);
        Action action;
        // Selection mode is checked first, so a link collection inside a selection grid is
        // selected rather than followed.
        if (flag)
        {
            action = delegate
            {
                ParentGrid.SelectCollection(det);
            };
        }
        else if (det.CollectionType == CollectionType.Link)
        {
            action = delegate
            {
                DeepLinkCallback(det);
            };
        }
        else
        {
            action = delegate
            {
                CollectionMenuPage.Show(det);
            };
        }
        // The callback can arrive after this cell has been destroyed, hence the Unity null checks
        // before touching rawImage. The title is cleared only when a texture actually arrived and
        // the collection hides its title, so a failed load keeps the title over the placeholder.
        CachedTextureLoader.LoadTexture(imageUrl, false, delegate(Texture2D tex)
        {
            if (this != null && base.gameObject != null && (UnityEngine.Object)tex != (UnityEngine.Object)null)
            {
                rawImage.texture = tex;
                if (!det.ShowTitle)
                {
                    text.text = string.Empty;
                }
            }
        });
        Setup(det.Id, action, texture, det.Title);
    }

    /// <summary>
    /// Adds a further click listener alongside any that Setup added; with no button assigned it
    /// does nothing.
    /// </summary>
    public void InitializeLink(Action linkClickedAction)
    {
        if ((UnityEngine.Object)button != (UnityEngine.Object)null)
        {
            button.onClick.AddListener(delegate
            {
                linkClickedAction();
            });
        }
    }

    /// <summary>
    /// Showing the overlay also punches the checkmark's scale by 0.3 over 0.2 seconds with one
    /// vibration; deselecting only hides the overlay.
    /// </summary>
    public void SetItemSelected(bool isSelected)
    {
        selectionObject.SetActive(isSelected);
        if (isSelected)
        {
            checkmarkImage.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.3f, 0.3f, 1f), 0.2f, 1, 1f);
        }
    }

    /// <summary>
    /// The game object is renamed to the collection id, and the label falls back to that id when no
    /// title is given. Each call adds a listener, and earlier listeners stay on the button.
    /// </summary>
    private void Setup(string collectionId, Action collectionClickedAction, Texture collectionTexture, string titleOverride = null)
    {
        CollectionId = collectionId;
        base.gameObject.name = collectionId;
        text.text = titleOverride ?? collectionId;
        rawImage.texture = collectionTexture;
        if ((UnityEngine.Object)button != (UnityEngine.Object)null)
        {
            button.onClick.AddListener(delegate
            {
                collectionClickedAction();
            });
        }
    }

    /// <summary>
    /// Only the collection's LinkTarget is passed on, with no extra action type.
    /// </summary>
    private void DeepLinkCallback(CollectionDetails collectionDetails)
    {
        DeeplinkHelper.ExecuteOrStashDeepLink(collectionDetails.LinkTarget, DeepLinkActionType.None);
    }

}
