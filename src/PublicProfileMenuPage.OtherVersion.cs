/*
 * Shows another user's public profile as a tabbed page. The static Show logs an analytics event,
 * creates the page and calls ShowInstance, which clears the old UI and fetches the profile by user
 * ID. On success OnProfileFetched stores the profile and builds one button per instrument.
 * Selecting an instrument rebuilds the tab buttons and refills the statistics view for it. The
 * fetched profile, the current instrument and the stats instance are shared state that the later
 * steps read, so the tabs depend on a successful fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UI.StudentMyProfiles;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PublicProfileMenuPage : TabbedMenuPage<PublicProfileMenuPage>
{
    /// <summary>
    /// Set by ShowInstance before the fetch, so it holds the requested ID while the profile is
    /// still loading; Populate passes it to PopulateImage.
    /// </summary>
    public string UserID
    {
        get;
        private set;
    }

    [Header("Top bar")]
    public Text NameLabel;
    public StudentInstrumentButton InstrumentButtonPrefab;
    public GameObject InstrumentSelector;

    public GameObject LoadingIndicator;

    [Header("Tabs")]
    public GameObject SongListContent;

    [Header("Stats tab")]
    public PublicProfileStats StatsTabPrefab;

    [Header("Song list tab")]
    public PublicProfileSongList SongList;

    /// <summary>
    /// Created on first use by ShowStatistics and reused for later profiles; Populate and
    /// InitializeFollowButtons use it without a null check, so it has to exist by the time they
    /// run.
    /// </summary>
    private PublicProfileStats statsInstance;

    private V3PublicProfile publicProfile;
    private List<StudentInstrumentButton> instrumentButtons;
    /// <summary>
    /// Set only by SelectInstrument; it is the key into Stats and Levels and the filter for every
    /// song list tab.
    /// </summary>
    private Instrument currentInstrument;

    public static void Show(string inUserID, string inSource)
    {
        Show(inUserID, string.Empty, inSource);
    }

    /// <summary>
    /// The analytics variant compares the requested ID with the signed-in profile, so viewing your
    /// own profile logs "Own"; the shorter overload passes an empty username, which leaves the name
    /// label blank until the fetch returns.
    /// </summary>
    public static void Show(string inUserID, string inUsername, string inSource)
    {
        var dict = new Dictionary<string, object>
            {
                { "Source", inSource },
                { "Menu Variant", inUserID == ProfileManager.CurrentProfileId ? "Own" : "Other"}
            };
        AnalyticsDatabase.NotifyEvent("Public Profile", dict);

        CreateInstance();
        Instance.ShowInstance(inUserID, inUsername);
    }

    public void OnFollowToggled()
    {
        // The request carries the follow state from before the flip, and the local flag is flipped
        // without waiting for the post, so the buttons swap at once.
        var request = new PublicProfileFollowingRequest {UserID = publicProfile.ID, Following = publicProfile.Following};

        HTTPRequestManager.Post(request, "Public Profile", null);

        publicProfile.Following = !publicProfile.Following;

        InitializeFollowButtons();
    }

    /// <summary>
    /// Puts the page into a loading state. It hides the active tab and both follow buttons and
    /// destroys the previous profile's instrument buttons so none of them can be pressed while the
    /// next profile loads.
    /// </summary>
    void Clear()
    {
        if (CurrentTab != null)
        {
            CurrentTab.SetActive(false);
        }

        LoadingIndicator.SetActive(true);
        if (statsInstance != null)
        {
            statsInstance.FollowButton.gameObject.SetActive(false);
            statsInstance.UnfollowButton.gameObject.SetActive(false);
        }

        foreach (Transform child in InstrumentSelector.transform)
        {
            Destroy(child.gameObject);
        }
    }

    void ShowInstance(string inUserID, string inUsername = null)
    {
        // Clear runs before the fetch so the previous profile's data isn't shown; the passed
        // username fills the label until OnProfileFetched replaces it with the server's value.
        Clear();
        UserID = inUserID;

        NameLabel.text = inUsername;
        Open();

        var request = new NuguRequest(
            $"/profile/{inUserID}",
            HTTPMethods.Get,
            null,
            true);

        request.Execute<V3PublicProfile>(OnProfileFetched);
    }

    void OnProfileFetched(NuguResponse<V3PublicProfile> response)
    {
        // The page can be destroyed while the request is in flight; Unity makes a destroyed object
        // compare equal to null, so this stops the callback from touching destroyed UI.
        if (this == null)
            return;

        if (!response.IsSuccess)
        {
            // I.e. Profile is not public or the user no longer exists.
            GenericErrorPopup.Show("Could not load this profile either because it is private or the user no longer exists." , null);
            // Closing here avoids leaving the page stuck on the loading indicator.
            Close ();
            return;
        }

        publicProfile = response.Data;
        NameLabel.text = publicProfile.Username;

        InitializeInstruments();
    }

    private void InitializeFollowButtons()
    {
        // Follow buttons appear only on someone else's profile, and a private profile only offers
        // Unfollow, when it is already followed. Example: private and not followed shows neither
        // button; public and not followed shows Follow.
        bool isNotOwnProfile = publicProfile.ID != ProfileManager.CurrentProfileId;
        bool allowRelationship = !publicProfile.IsPrivate || publicProfile.Following;

        statsInstance.FollowButton.gameObject.SetActive(isNotOwnProfile && allowRelationship && !publicProfile.Following);
        statsInstance.UnfollowButton.gameObject.SetActive(isNotOwnProfile && allowRelationship && publicProfile.Following);
    }

    void InitializeInstruments()
    {
        // Voice is never offered. If any instrument has a successful note and chord count, only
        // those instruments are kept, sorted highest first. Example: Levels Guitar, Piano, Bass
        // with counts 10, 50, 0 gives Piano, Guitar.
        instrumentButtons = new List<StudentInstrumentButton>();

        List<Instrument> instruments = new List<Instrument>();
        if (publicProfile.Levels != null)
        {
            instruments.AddRange(publicProfile.Levels.Keys.Where(x => x != Instrument.Voice));
        }

        // Order instruments by most played.
        List<Instrument> orderby = null;
        if (publicProfile.Stats != null)
        {
            orderby = instruments
                .Where(x => publicProfile.Stats.ContainsKey(x) && publicProfile.Stats[x].SuccessfulNoteAndChordCount > 0)
                .OrderByDescending(x => publicProfile.Stats[x].SuccessfulNoteAndChordCount).ToList();
        }

        // When no instrument has plays, the key order of Levels is kept unsorted.
        if (orderby != null && orderby.Count > 0)
        {
            instruments = orderby;
        }

        // Add Guitar by default if no instruments were specified.
        if (instruments.Count == 0)
        {
            instruments.Add(Instrument.Guitar);
        }

        foreach (var instrument in instruments)
        {
            // Buttons start unselected; SelectInstrument then marks the one that matches.
            StudentInstrumentButton button = InstrumentSelector.InstantiateAndPrepare(InstrumentButtonPrefab);
            button.SelectedColor = Color.white;
            button.UnselectedColor = Colors.Grey5;
            button.Instrument = instrument;
            button.Selected = false;
            button.Callback = SelectInstrument;
            instrumentButtons.Add(button);
        }
        // The Guitar fallback keeps the list non-empty, so First cannot throw; the initial
        // selection is the most played instrument.
        SelectInstrument(instrumentButtons.First().Instrument);
    }

    void SelectInstrument(Instrument instrument)
    {
        // Runs at initialisation and from each button's callback; it marks only the matching
        // button and re-runs Populate for the new instrument.
        foreach (var button in instrumentButtons)
        {
            button.Selected = (button.Instrument == instrument);
        }
        currentInstrument = instrument;
        Populate();
    }

    bool SongListNonEmpty(List<V3SongListElement> songList)
    {
        // A list counts only if it has an entry for the current instrument, so a tab holding only
        // other instruments' songs is hidden.
        return songList != null && songList.Count(x => x.Instrument == currentInstrument) > 0;
    }

    void Populate()
    {
        // Statistics is always the first tab and the others are added only when they have songs;
        // the lambdas read publicProfile when pressed, not now.
        List<BackButtonHandler.ButtonProperties> buttonsProperties = new List<BackButtonHandler.ButtonProperties>();
        buttonsProperties.Add(new BackButtonHandler.TextButtonProperties("Statistics", () => ShowTab(ShowStatistics)));
        if (SongListNonEmpty(publicProfile.History))
        {
            buttonsProperties.Add(new BackButtonHandler.TextButtonProperties("History",
                () => ShowTab(() => ShowSongList(publicProfile.History))));
        }
        if (SongListNonEmpty(publicProfile.Favorites))
        {
            buttonsProperties.Add(new BackButtonHandler.TextButtonProperties("Favorites",
                () => ShowTab(() => ShowSongList(publicProfile.Favorites))));
        }
        if (SongListNonEmpty(publicProfile.PublicUploads))
        {
            buttonsProperties.Add(new BackButtonHandler.TextButtonProperties("User generated",
                () => ShowTab(() => ShowSongList(publicProfile.PublicUploads))));
        }

        ButtonManager.ReplaceButtons(buttonsProperties.ToArray());

        // Missing stats become null and missing levels an empty dictionary, so PopulateStats
        // always receives a levels map.
        V3TypedProfileStatistics stats = publicProfile.Stats?.ContainsKey(currentInstrument) == true
            ? publicProfile.Stats[currentInstrument]
            : null;
        var levels = publicProfile.Levels?.ContainsKey(currentInstrument) == true
            ? publicProfile.Levels[currentInstrument]
            : new Dictionary<FundamentalType, float>();

        statsInstance.PopulateStats(stats, levels, currentInstrument, Content);

        statsInstance.PopulateImage(UserID);
        statsInstance.gameObject.SetActive(true);
        // ShowStatistics shows the stats view only while this indicator is off, so turning it off
        // here follows the stats view becoming visible.
        LoadingIndicator.SetActive(false);
    }

    void ShowStatistics()
    {
        if (statsInstance == null)
        {
            // It is placed first among Content's children, and the follow event is wired only at
            // creation, so switching tabs repeatedly adds no duplicate handlers.
            statsInstance = Content.InstantiateAndPrepare(StatsTabPrefab);
            statsInstance.transform.SetAsFirstSibling();
            statsInstance.OnFollowToggled += OnFollowToggled;
        }

        CurrentTab = statsInstance.gameObject;
        // While still loading, the tab is recorded but kept hidden until Populate shows it.
        statsInstance.gameObject.SetActive(!LoadingIndicator.activeSelf);
        InitializeFollowButtons();
    }

    void ShowSongList(IEnumerable<V3SongListElement> songList)
    {
        CurrentTab = SongList.gameObject;
        CurrentTab.SetActive(true);

        // Only entries for the instrument selected when the tab opens are listed.
        SongList.Initialize(songList.Where(x => x.Instrument == currentInstrument));
    }
}
