/*
 * Menu page that hosts a CollectionListView for one collection and sets up its header by
 * ownership. The static Show overloads create the page instance and pass either stored collection
 * details or a smart collection built from an algorithm. Each ShowInstance stores
 * selectedCollection before Open, because Open reads owner, privacy and origin from it, and only
 * then starts the list. Edit mode switches the list rows together with the More, exit and filter
 * buttons. Closing reports IsContentChanged to the close listeners, then clears both the listeners
 * and the flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[Serializable]
public class CollectionClosedEvent : UnityEvent<bool>
{
}

public class CollectionMenuPage : AnimatedMenuPage<CollectionMenuPage>
{
    [SerializeField]
    private SongFilterPanel SongFilterPanel;

    [SerializeField]
    private MinMaxSlider SongLevelFilter;

    [SerializeField]
    private ButtonHighlighter FilterButtonHighlight;

    [SerializeField]
    private Button MoreButton;

    [SerializeField]
    private Button ExitEditModeButton;

    [SerializeField]
    private GameObject PublicIcon;

    [SerializeField]
    private GameObject PrivateIcon;

    [SerializeField]
    private GameObject PrivacyIconContainer;

    [SerializeField]
    private Text UserName;

    [SerializeField]
    private GameObject UserNameContainer;

    public CollectionListView CollectionListView;

    public CollectionClosedEvent CollectionCloseEvent;

    private CollectionDetails selectedCollection;

    public bool IsContentChanged { get; set; }

    public static void Show(CollectionDetails collection)
    {
        MenuPage<CollectionMenuPage>.CreateInstance();
        MenuPage<CollectionMenuPage>.Instance.ShowInstance(collection);
    }

    public static void Show(CollectionAlgorithm algorithm, string title, bool activateFilterSettings = false)
    {
        MenuPage<CollectionMenuPage>.CreateInstance();
        MenuPage<CollectionMenuPage>.Instance.ShowInstance(algorithm, title, activateFilterSettings);
    }

    protected override void Close()
    {
        base.Close();
        if (CollectionCloseEvent != null)
        {
            CollectionCloseEvent.Invoke(IsContentChanged);
            // Listeners are removed after they fire, so each subscriber hears about one close
            // only.
            CollectionCloseEvent.RemoveAllListeners();
        }
        IsContentChanged = false;

        // About one second after closing, unused assets are unloaded and a garbage collection is
        // forced, run on the shared coroutine runner.
        CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 1f, delegate
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        });
    }

    public void OnMoreClicked()
    {
        CollectionContextPopup.Show(selectedCollection);
    }

    public void OnExitEditModeClicked()
    {
        // Leaving edit mode reloads the list, then puts the More and filter buttons back.
        CollectionListView.Reload();
        SetEditMode(false);
    }

    public void SetEditMode(bool editMode)
    {
        CollectionListView.SetEditMode(editMode);
        MoreButton.gameObject.SetActive(!editMode);
        ExitEditModeButton.gameObject.SetActive(editMode);
        FilterButtonHighlight.gameObject.SetActive(!editMode);
    }

    public void ForceClose()
    {
        Close();
    }

    protected override void Open()
    {
        base.Open();
        // Owners see a public or private icon instead of a username. Other viewers see the owner's
        // username only for user-created collections that have one; otherwise the title is
        // centred.
        if (SingletonBehaviour<ProfileManager>.Instance.Current.Id == selectedCollection.Owner)
        {
            UserNameContainer.SetActive(false);
            PrivacyIconContainer.SetActive(true);
            PublicIcon.SetActive(selectedCollection.Public);
            PrivateIcon.SetActive(!selectedCollection.Public);
        }
        else
        {
            PrivacyIconContainer.SetActive(false);
            if (selectedCollection.Origin != LineageType.User || string.IsNullOrEmpty(selectedCollection.OwnerUsername))
            {
                UserNameContainer.SetActive(false);
                CollectionListView.Title.alignment = TextAnchor.MiddleCenter;
            }
            else
            {
                UserNameContainer.SetActive(true);
                UserName.text = selectedCollection.OwnerUsername;
            }
        }
        // More is offered only for regular collections owned by the current profile, and the exit
        // edit mode button always starts hidden.
        MoreButton.gameObject.SetActive(IsEditableCollection());
        ExitEditModeButton.gameObject.SetActive(false);
    }

    private void ShowInstance(CollectionDetails collection)
    {
        if (SongMenuPage.Visible.Value)
        {
            SongMenuPage.SetOpenCollectionMenuPage(this);
        }
        selectedCollection = collection;
        Open();
        CollectionListView.Show(selectedCollection);
        CollectionUtilities.InvokeGetPrivacyOfCollectionEvent(selectedCollection);
    }

    private void ShowInstance(CollectionAlgorithm algorithm, string title, bool activateFilterSettings = false)
    {
        if (SongMenuPage.Visible.Value)
        {
            SongMenuPage.SetOpenCollectionMenuPage(this);
        }
        CollectionDetails collection = new CollectionDetails();
        collection.Title = title;
        // With admin-page origin, Open hides the username and centres the title for anyone who
        // isn't the owner, and the Smart type keeps More hidden.
        collection.Origin = LineageType.Admin_pages;
        collection.CollectionType = CollectionType.Smart;
        selectedCollection = collection;
        Open();

        // The level filter is set before CollectionListView.Show starts loading.
        if (activateFilterSettings)
        {
            ActivateFilter();
        }
        CollectionListView.Show(algorithm, title);
        CollectionUtilities.InvokeGetPrivacyOfCollectionEvent(collection);
    }

    private void ActivateFilter()
    {
        int currentUserMasterLevel = (int)SingletonBehaviour<ProfileManager>.Instance.Current.MasterLevel;
        // The range runs from two levels below the profile's master level up to it, truncated to
        // int first: master level 12 gives 10 to 12.
        SongLevelFilter.UpdateValues(currentUserMasterLevel - 2, currentUserMasterLevel);
    }

    private bool IsEditableCollection()
    {
        return selectedCollection.CollectionType == CollectionType.Regular && SingletonBehaviour<ProfileManager>.Instance.Current.Id == selectedCollection.Owner;
    }

}
