/*
 * Drives the top-level songs menu. Static entry points set the shared CurrentPage, show the page
 * and point its SongListView at that entry, then log a load event if the page is still visible a
 * second later. Navigation to MySongs waits in goToMySongsOnAwake while the object is inactive,
 * and a coroutine finishes it: it waits out loading, then enters the "mysongs" collection. A
 * first-visit guide is polled each Update until the list is ready. Reloads go to the collection
 * page instead whenever that page is visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analysis;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class SongMenuPage : TopMenuPage<SongMenuPage>
{
    /// <summary>
    /// Static, so the entry point survives between openings; Close resets it to Home, which is also
    /// the only entry on which the guide may appear.
    /// </summary>
    public static SongEntryPoint CurrentPage = SongEntryPoint.Home;

    public SongListView SongListView;

    private CollectionMenuPage openCollectionMenuPage;
    private bool goToMySongsOnAwake;
    private bool shouldShowGuide;

    /// <summary>
    /// CurrentPage is set before Show so that Open already shows the right entry; GoToPage then
    /// repeats the switch and schedules a second delayed analytics check.
    /// </summary>
    public static void Show(SongEntryPoint songEntryPoint)
    {
        CurrentPage = songEntryPoint;
        Show();
        GoToPage(songEntryPoint);
    }

    public static void GoToPage(SongEntryPoint songEntryPoint)
    {
        CurrentPage = songEntryPoint;
        MenuBar.Instance.ChangeTopMenuFocus(MenuBar.MenuTab.Songs);
        SongMenuPage.Instance.SongListView.Show(CurrentPage);
        // The analytics event is sent only if the page is still visible one second later, so a
        // page closed quickly is not counted as loaded.
        Instance.Delay(1f, () => {
            if (Visible.Value)
            {
                Analytics.SongsScreenLoaded(CurrentPage);
            }
        });
    }

    /// <summary>
    /// Only the "upload" action does anything; null and every other string are ignored.
    /// </summary>
    public static void GoToSongCreator(string action)
    {
        if (action == null)
            return;

        if (action == "upload")
        {
            Analytics.CreateContentScreenOpened();
            BackingTrackMenuPage.Show(null, CreateTrackType.Chords, true);
        }
    }

    public static bool IsLoading()
    {
        return Instance.SongListView.IsLoading;
    }

    /// <summary>
    /// Uses string inequality, so two nulls count as the same phrase and a null versus an empty
    /// string counts as new.
    /// </summary>
    public static bool IsNewSearchPhrase(string phrase)
    {
        return Instance.SongListView.SearchPhrase != phrase;
    }

    public static void SetOpenCollectionMenuPage(CollectionMenuPage collectionMenuPage)
    {
        Instance.SetOpenCollectionMenuPageInstance(collectionMenuPage);
    }

    /// <summary>
    /// If the page object is inactive, the request is stored in goToMySongsOnAwake and OnEnable
    /// carries it out later.
    /// </summary>
    public static void GoToMySongs(bool initialLoad=false)
    {
        if (Instance == null || Instance.gameObject == null)
            return;
    
        if (SingletonBehaviour<MenuManager>.Instance.IsInStack(TopSearchMenuPage.Instance))
        {
            TopSearchMenuPage.Hide();
        }

        if (initialLoad)
        {
            // When we go to mysongs from homemenurepertoire there may have already 
            // been some requests that got stale resulting to cached pages not being 
            // refreshed properly.
            // (And we only want this extra reload on songspage initial load.)
            Instance.goToMySongsOnAwake = true;
            Instance.ReloadSongPages();
        }

        if (Instance.gameObject.activeInHierarchy)
        {
            // GoToMySongsInstance clears the flag set in the initialLoad branch, so the navigation
            // is not repeated on the next OnEnable.
            Instance.GoToMySongsInstance();
        }
        else
        {
            Instance.goToMySongsOnAwake = true;
        }
    }

    public static void ShowContentCreationMenu()
    {
        SimpleMenuPage<CreateContentMenuPage>.Show();
    }

    public GameObject GetCollectionItemForGuide()
    {
        return SongListView.GetCollectionItemForGuide();
    }

    public CollectionGridItem GetCollectionItemByReference(string collectionReferenceName)
    {
        return SongListView.GetCollectionItemByReference(collectionReferenceName);
    }

    protected override void Open()
    {
        base.Open();
        MenuBar.Instance.ChangeTopMenuFocus(MenuBar.MenuTab.Songs);
        SongMenuPage.Instance.SongListView.Show(CurrentPage);
        Instance.Delay(1f, () => {
            if (Visible.Value)
            {
                Analytics.SongsScreenLoaded(CurrentPage);
            }
        });
    }

    /// <summary>
    /// Unused assets are unloaded and a collection is forced one second after closing. The delay is
    /// scheduled on CoroutineRunner rather than on this page.
    /// </summary>
    protected override void Close()
    {
        base.Close();
        CurrentPage = SongEntryPoint.Home;
        SingletonBehaviour<CoroutineRunner>.Instance.Delay(1f, () => {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        });
    }

    /// <summary>
    /// When the collection page is visible, its list is reloaded and the tracked open page is
    /// marked as changed; otherwise only the song list reloads.
    /// </summary>
    public void ReloadSongPages()
    {
        if (MenuPage<CollectionMenuPage>.Visible.Value)
        {
            if(MenuPage<CollectionMenuPage>.Instance != null && MenuPage<CollectionMenuPage>.Instance.CollectionListView != null) {
              MenuPage<CollectionMenuPage>.Instance.CollectionListView.Reload();
            }
            if (openCollectionMenuPage != null)
            {
                openCollectionMenuPage.IsContentChanged = true;
            }
        }
        else if(SongListView != null)
        {
            SongListView.Reload();
        }
    }

    public void SetSearchPhrase(string phrase)
    {
        SongListView.SearchPhrase = phrase;
    }

    public void ShowCollectionSearchResults()
    {
        CollectionSearchMenuPage.Show(SongListView.SearchPhrase);
    }

    protected override void Awake()
    {
        base.Awake();
        // Read once per Awake; after the guide is shown, FirstTime.IsFirstTimeSongsEntry is
        // cleared, so later instances skip it.
        shouldShowGuide = FirstTime.IsFirstTimeSongsEntry;
    }

    protected override void Update()
    {
        base.Update();
        if (shouldShowGuide)
        {
            ShowSongsGuideIfReady();
        }
    }

    private void OnEnable()
    {
        if (goToMySongsOnAwake)
        {
            GoToMySongsInstance();
        }
    }

    private void GoToMySongsInstance()
    {
        goToMySongsOnAwake = false;
        StartCoroutine(NavigateToMySongs());
    }

    /// <summary>
    /// The two wait loops first ensure Show has finished loading, then that the MySongs entry has
    /// loaded, with a further half-second pause for the grid to fill.
    /// </summary>
    private IEnumerator NavigateToMySongs()
    {
        Show();
        // Without the waiting screen the player might try to switch tabs while the song loads, which will break our logic. 
        GenericWaitingScreen.StartWaiting(gameObject, "Loading...", true, () => StopCoroutine(NavigateToMySongs()));

        while(IsLoading() || !Visible.Value)
        {
            yield return null;
        }
        GoToPage(SongEntryPoint.MySongs);

        while(IsLoading() || !Visible.Value)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        // One lookup is made, then up to 10 retries, each followed by a 0.1 s wait, so the item is
        // searched for for about one more second. The waiting screen is removed whether or not it
        // is found.
        CollectionGridItem myRepertoireItem = Instance.GetCollectionItemByReference("mysongs");
        for(int tries = 10; myRepertoireItem == null && tries > 0; tries--)
        {
            myRepertoireItem = Instance.GetCollectionItemByReference("mysongs");
            yield return new WaitForSeconds(0.1f);
        }
        GenericWaitingScreen.StopWaiting(gameObject);
        if(myRepertoireItem != null)
        {
            myRepertoireItem.EnterCollection();
        }
    }

    /// <summary>
    /// collectionMenuPage must not be null, since its close event is subscribed at once; closing it
    /// clears the reference and may trigger a reload.
    /// </summary>
    private void SetOpenCollectionMenuPageInstance(CollectionMenuPage collectionMenuPage)
    {
        this.openCollectionMenuPage = collectionMenuPage;
        collectionMenuPage.CollectionCloseEvent.AddListener(OnCollectionMenuPageClosed);
    }

    private void ShowSongsGuideIfReady()
    {
        // Polled every Update. The guide needs the visible, loaded Home entry with a collection
        // item to point at, and this page on top of the menu stack.
        if (Visible.Value &&
            !IsLoading() &&
            CurrentPage == SongEntryPoint.Home &&
            Instance.GetCollectionItemForGuide() != null &&
            SingletonBehaviour<MenuManager>.Instance.TopmostPageTypeMatches(Instance))
        {
            // Cleared before showing, so the guide is built only once even though Update keeps
            // running.
            shouldShowGuide = false;
            ShowSongsGuide();
        }
    }

    private void OnCollectionMenuPageClosed(bool reloadSongsPage)
    {
        openCollectionMenuPage = null;
        if (reloadSongsPage)
        {
            ReloadSongPages();
        }
    }

    private void ShowSongsGuide()
    {
        List<GuideStep> guideSteps = new List<GuideStep>();

        GameObject collectionItem = Instance.GetCollectionItemForGuide();


        guideSteps.Add(new GuideStep("Use the search to find your favourite songs.", MenuBar.Instance.SearchIcon.gameObject, GuideStep.GuideTipDirection.Bottom));
        // The collection step is added only when a grid item exists, so the guide has three or
        // four steps.
        if (collectionItem != null)
        {
            guideSteps.Add(new GuideStep("Check out the collections to discover the most popular songs in Privaren.", collectionItem, GuideStep.GuideTipDirection.Bottom));
        }
        guideSteps.Add(new GuideStep("Add your own songs by clicking on the plus icon.", MenuBar.Instance.BottomButtonManager.AddButton.gameObject, GuideStep.GuideTipDirection.Bottom));
        guideSteps.Add(new GuideStep("Switch to the \"My Repertoire\" tab to see your songs, collections, favorites, and more.", MenuBar.Instance.BottomButtonManager.gameObject, GuideStep.GuideTipDirection.Bottom));
        SongsGuideMenuPage.Show(guideSteps);
        FirstTime.IsFirstTimeSongsEntry = false;
    }
}
