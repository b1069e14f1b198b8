/*
 * Hosts the collection page: static Show creates the page instance and opens it either for a
 * stored collection or for an algorithm list under a title. ShowInstance records the selected
 * collection before Open, because Open reads its owner and privacy. Open uses these to choose
 * between the privacy icons and the owner button, and to enable the More menu for the owner's
 * custom collections. The list is then shown and the level filter set up, with the filter hidden
 * for pro drums. Closing reports through CollectionCloseEvent whether content changed, drops its
 * listeners and frees unused assets a second later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]

public class CollectionClosedEvent : UnityEngine.Events.UnityEvent<bool>
{
}

public class CollectionMenuPage : AnimatedMenuPage<CollectionMenuPage>
{
    const float FullScreenRectTop = -90f;

    public CollectionListView CollectionListView;
    public CollectionClosedEvent CollectionCloseEvent;
    [SerializeField] MinMaxSlider SongLevelFilter;
    [SerializeField] ButtonHighlighter FilterButtonHighlight;
    [SerializeField] Button MoreButton;
    [SerializeField] Button ExitEditModeButton;
    [SerializeField] GameObject PublicIcon;
    [SerializeField] GameObject PrivateIcon;
    [SerializeField] GameObject PrivacyIconContainer;
    public PublicProfileAccessControl OwnerButton;

    public bool IsContentChanged { get; set; }

    CollectionData selectedCollection;

    public static void Show(CollectionData collection)
    {
        MenuPage<CollectionMenuPage>.CreateInstance(null);
        MenuPage<CollectionMenuPage>.Instance.ShowInstance(collection);
    }

    public static void Show(CollectionAlgorithm algo, string title, bool useRecommendedFilters = false)
    {
        MenuPage<CollectionMenuPage>.CreateInstance(null);
        MenuPage<CollectionMenuPage>.Instance.ShowInstance(algo, title, useRecommendedFilters);
    }

    public static void Hide()
    {
        if (MenuPage<CollectionMenuPage>.Instance == null)
        {
            return;
        }

        MenuPage<CollectionMenuPage>.Instance.Close();
    }

    protected override void Close()
    {
        base.Close();

        if (CollectionCloseEvent != null)
        {
            CollectionCloseEvent.Invoke(IsContentChanged);
            // Listeners are removed after each close, so subscribers must add them again for the
            // next opening.
            CollectionCloseEvent.RemoveAllListeners();
        }

        // Reset so the next opening starts with no change recorded.
        IsContentChanged = false;

        SingletonBehaviour<CoroutineRunner>.Instance.DelayActionCoroutine(1f, () =>
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        });
    }

    public void OnMoreClicked()
    {
        CollectionContextPopup.Show(selectedCollection);
    }

    public void OnExitEditModeClicked()
    {
        CollectionListView.Reload();
        SetEditMode(false);
    }

    /// <summary>
    /// While editing, More and the filter button are hidden and only the exit button shows.
    /// </summary>
    public void SetEditMode(bool on)
    {
        CollectionListView.SetEditMode(on);
        MoreButton.gameObject.SetActive(!on);
        ExitEditModeButton.gameObject.SetActive(on);
        FilterButtonHighlight.gameObject.SetActive(!on);
    }

    protected override void Open()
    {
        base.Open();

        // Owners see the public or private icon; everyone else sees the owner button instead.
        if (SingletonBehaviour<ProfileManager>.Instance.Current.Id == selectedCollection.Owner)
        {
            OwnerButton.gameObject.SetActive(false);
            PrivacyIconContainer.SetActive(true);
            PublicIcon.SetActive(selectedCollection.Public);
            PrivateIcon.SetActive(!selectedCollection.Public);
        }
        else
        {
            PrivacyIconContainer.SetActive(false);

            // The last argument is true for any collection whose origin is not User; if Initialize
            // returns false, the list title is centred.
            if (!OwnerButton.Initialize(selectedCollection.OwnerData, ProfileLinkContext.Collection, null, PublicProfileAccessControl.UnavailableBehaviour.DeactivateGameObject, selectedCollection.Origin != CollectionOrigin.User))
            {
                CollectionListView.Title.alignment = TextAnchor.MiddleCenter;
            }
        }

        MoreButton.gameObject.SetActive(IsEditableCollection());
        ExitEditModeButton.gameObject.SetActive(false);
    }

    void ShowInstance(CollectionData collection)
    {
        if (MenuPage<SongMenuPage>.Visible.Value)
        {
            SongMenuPage.SetOpenCollectionMenuPage(this);
        }

        // When opened with top search in the menu stack, the page switches to its full-screen
        // layout.
        if (SingletonBehaviour<MenuManager>.Instance.IsInStack(MenuPage<TopSearchMenuPage>.Instance))
        {
            SetFullScreen();
        }

        // Must come before Open, which dereferences selectedCollection.
        selectedCollection = collection;

        Open();

        CollectionListView.Show(selectedCollection);
        CollectionEventLogger.LogCollectionView(selectedCollection);

        if (ProfileManager.CurrentInstrument == Instrument.Pro_Drums)
        {
            FilterButtonHighlight.gameObject.SetActive(false);
        }
        else
        {
            ActivateFilter();
        }
    }

    void ShowInstance(CollectionAlgorithm algo, string title, bool useRecommendedFilters = false)
    {
        if (MenuPage<SongMenuPage>.Visible.Value)
        {
            SongMenuPage.SetOpenCollectionMenuPage(this);
        }

        if (SingletonBehaviour<MenuManager>.Instance.IsInStack(MenuPage<TopSearchMenuPage>.Instance))
        {
            SetFullScreen();
        }

        // A title-only collection marked as an admin-pages smart collection, so Open and the view
        // logger have data to read; it is not Custom, so the More button stays hidden.
        var dashboardCollection = new CollectionData();
        dashboardCollection.Title = title;
        dashboardCollection.Origin = CollectionOrigin.Admin_pages;
        dashboardCollection.CollectionType = CollectionType.Smart;
        selectedCollection = dashboardCollection;

        Open();

        // Here the filter is applied before the list loads, unlike the stored-collection path,
        // which shows the list first.
        if (ProfileManager.CurrentInstrument == Instrument.Pro_Drums)
        {
            FilterButtonHighlight.gameObject.SetActive(false);
        }
        else
        {
            ActivateFilter(useRecommendedFilters);
        }

        CollectionListView.Show(algo, title);
        CollectionEventLogger.LogCollectionView(dashboardCollection);
    }

    void ActivateFilter(bool useRecommendedFilters = false)
    {
        // Without recommended filters, the slider's current range is applied again.
        var min = (int)SongLevelFilter.MinValue;
        var max = (int)SongLevelFilter.MaxValue;

        // The recommended range runs from two levels below mastery up to mastery: mastery 5 gives
        // 3 to 5, and mastery 1 gives 0 to 1.
        if (useRecommendedFilters)
        {
            var masteryLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
            min = Mathf.Max(0, masteryLevel - 2);
            max = masteryLevel;
        }

        SongLevelFilter.UpdateValues(min, max);
        CollectionListView.SetLevelFilter(min, max, false);
    }

    bool IsEditableCollection()
    {
        return selectedCollection.CollectionType == CollectionType.Custom
            && SingletonBehaviour<ProfileManager>.Instance.Current.Id == selectedCollection.Owner;
    }

    void SetFullScreen()
    {
        // Places the top edge of the content, buttons and background 90 units below their top
        // anchors.
        var contentRectTransform = Content.GetComponent<RectTransform>();
        contentRectTransform.offsetMax = new Vector2(contentRectTransform.offsetMax.x, FullScreenRectTop);

        var buttonsRectTransform = Buttons.GetComponent<RectTransform>();
        buttonsRectTransform.offsetMax = new Vector2(buttonsRectTransform.offsetMax.x, FullScreenRectTop);

        var backgroundRectTransform = Background.GetComponent<RectTransform>();
        backgroundRectTransform.offsetMax = new Vector2(backgroundRectTransform.offsetMax.x, FullScreenRectTop);
    }
}
