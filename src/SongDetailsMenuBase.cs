/*
 * Base for a song details page with tabbed content, with one shared instance per concrete page
 * type T held by MenuPage<T>. Show creates that instance, fills the title and challenge styling
 * from the SongData, opens it and logs an analytics event; the Song overload first loads the
 * SongData behind a loading screen. Subclasses build buttons whose handlers pass ShowChords,
 * ShowFretmap or ShowLeaderboards to ShowTab, which swaps CurrentTab instantly or through a fade
 * of TabContent. Each tab component is instantiated once under TabContent and reused, and it is
 * reinitialized with the current SongData on every show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class SongDetailsMenuBase<T> : AnimatedMenuPage<T> where T : SongDetailsMenuBase<T>
{
    public Text Title;
    public MenuButtonManager ButtonManager;
    public SongChords ChordsPrefab;
    public SongFretmap FretmapPrefab;
    public SongLeaderboard LeaderboardPrefab;
    public ContentAnimator TabContent;
    public ChallengeBackground ChallengeBackground;
    public ChallengeColoring ChallengeColoring;

    private SongChords chordsInstance;
    private SongFretmap fretmapInstance;
    private SongLeaderboard leaderboardInstance;

    protected GameObject CurrentTab { get; set; }
    public SongData SongData { get; private set; }
    /// <summary>Whether the page was opened from a public profile; cleared on every show.</summary>
    public bool OpenedFromPublicProfile { get; set; }

    /// <summary>
    /// Creates the instance before using it, then logs the opening with the caller-supplied source
    /// label.
    /// </summary>
    public static void Show(SongData songData, string source)
    {
        MenuPage<T>.CreateInstance();
        MenuPage<T>.Instance.ShowInstance(songData);
        SongAnalytics.SongDetailsOpened(songData, source);
    }

    /// <summary>
    /// The page for a song whose data (score and all) is loaded first, behind the loading screen; a
    /// song that cannot be loaded is logged and opens no page.
    /// </summary>
    public static void Show(Song song, string source)
    {
        GenericLoadingScreen.ShowFor(SongDataCache.Load(song), songData => Show(songData, source),
            error => Debug.LogError("Could not load song " + song.SongId + ": " + error.Message), "Loading song...");
    }

    protected virtual void ShowInstance(SongData songData)
    {
        // Because the flag is cleared here, a caller that marks the page as opened from a public
        // profile must set it after this call.
        OpenedFromPublicProfile = false;
        Populate(songData);
        Open();
    }

    public static void Hide()
    {
        if (MenuPage<T>.Instance == null)
            return;
        MenuPage<T>.Instance.Close();
    }

    void Populate(SongData songData)
    {
        SongData = songData;
        Title.text = SongData.Title.ToUpper();

        this.ChallengeBackground.Populate(SongData.WeeklyChallenge);
        this.ChallengeColoring.Populate(SongData.WeeklyChallenge);
    }

    /// <summary>
    /// There are three paths. With no tab shown yet, the action just runs. On an inactive page, the
    /// old tab is switched off and the new one on with no animation, since a coroutine cannot run
    /// on an inactive object. On an active page, the swap waits for a fade.
    /// </summary>
    protected void ShowTab(Action showAction)
    {
        if (CurrentTab == null)
            showAction();
        else if (!gameObject.activeSelf)
        {
            CurrentTab.gameObject.SetActive(false);
            showAction();
            CurrentTab.SetActive(true);
            // The challenge banner and instrument background are hidden only while the leaderboard
            // tab is current.
            var showChallengeImage = leaderboardInstance == null || CurrentTab != leaderboardInstance.gameObject;
            ChallengeBackground.BannerImage.gameObject.SetActive(showChallengeImage);
            GetComponentInChildren<InstrumentBackground>(true).Toggle(showChallengeImage);
        }
        else
        {
            // Stops a swap that is still waiting on its fade, so rapid tab clicks end with the
            // last requested tab.
            StopAllCoroutines();
            StartCoroutine(ReloadCoroutine(showAction));
        }
    }

    IEnumerator ReloadCoroutine(Action showAction)
    {
        TabContent.Hide();
        // Polls once per frame until the fade-out has finished, so the swap happens while the
        // content is invisible.
        while (TabContent.AnimationState != FadeState.Out)
            yield return null;
        CurrentTab.SetActive(false);
        showAction();
        CurrentTab.SetActive(true);
        TabContent.Show();
        var showChallengeImage = leaderboardInstance == null || CurrentTab != leaderboardInstance.gameObject;
        ChallengeBackground.BannerImage.gameObject.SetActive(showChallengeImage);
        GetComponentInChildren<InstrumentBackground>(true).Toggle(showChallengeImage);
    }

    protected void ShowChords()
    {
        // Created on first use only; later calls reuse the same instance and just reinitialize it.
        if (chordsInstance == null)
        {
            chordsInstance = TabContent.gameObject.InstantiateAndPrepare(ChordsPrefab);
            PrepareTab(chordsInstance);
        }
        chordsInstance.Initialize(SongData);
        CurrentTab = chordsInstance.gameObject;
    }

    protected void ShowFretmap()
    {
        if (fretmapInstance == null)
        {
            fretmapInstance = TabContent.gameObject.InstantiateAndPrepare(FretmapPrefab);
            PrepareTab(fretmapInstance);
        }
        fretmapInstance.Initialize(SongData);
        CurrentTab = fretmapInstance.gameObject;
    }

    protected void ShowLeaderboards(LeaderboardType leaderboardType)
    {
        if (leaderboardInstance == null)
        {
            leaderboardInstance = TabContent.gameObject.InstantiateAndPrepare(LeaderboardPrefab);
            PrepareTab(leaderboardInstance);
        }
        leaderboardInstance.Initialize(SongData, leaderboardType);
        CurrentTab = leaderboardInstance.gameObject;
    }

    /// <summary>
    /// Zeroes the position and size delta so the tab matches the rect its anchors define inside
    /// TabContent.
    /// </summary>
    protected void PrepareTab(MonoBehaviour tabInstance)
    {
        var rt = tabInstance.transform as RectTransform;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.zero;
    }
}
