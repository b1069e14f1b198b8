/*
 * Shows a user's public profile, the player's own or another's, as a tabbed page. The static Show
 * logs an analytics event, creates the page and waits for service status data. It then clears old
 * state, opens the page and requests the profile. The response fills the name, builds one button
 * per shown instrument and selects the first. Each instrument selection rebuilds the tab buttons
 * and refills the shared stats panel. The song tabs filter their lists to that instrument.
 * LoadingIndicator is the shared flag: Clear sets it, Populate clears it, and the stats tab stays
 * hidden while it is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PublicProfileMenuPage : TabbedMenuPage<PublicProfileMenuPage>
{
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
    /// Created once by ShowStatistics and reused for every profile this page shows afterwards.
    /// Clear checks it for null, but InitializeFollowButtons and Populate dereference it directly,
    /// so it must exist before they run.
    /// </summary>
    private PublicProfileStats statsInstance;
    /// <summary>
    /// Assigned only when a fetch succeeds; OnFollowToggled flips its Following flag locally.
    /// </summary>
    private PublicProfileData publicProfile;
    /// <summary>
    /// Rebuilt by InitializeInstruments in the same order as the instrument buttons;
    /// SelectInstrument walks it to mark exactly one button selected.
    /// </summary>
    private List<StudentInstrumentButton> instrumentButtons;
    /// <summary>
    /// The instrument whose stats and songs are on screen; every song tab and the stats panel
    /// filter by it.
    /// </summary>
    private Instrument currentInstrument;
    private ThirdPartyServiceStatus serviceStatus;

    public string UserID { get; private set; }

    /// <summary>
    /// Overload that passes an empty avatar frame.
    /// </summary>
    public static void Show(string userId, string nickname)
    {
        Show(userId, string.Empty, nickname);
    }

    public static void Show(string userId, string avatarFrame, string nickname)
    {
        // "Menu Variant" is "Own" only when the requested id equals ProfileManager.CurrentProfileId; the
        // nickname is reported as the source.
        var analyticsProperties = new Dictionary<string, object>()
        {
            {"Source", nickname},
            {"Menu Variant", userId == ProfileManager.CurrentProfileId ? "Own" : "Other"}
        };
        Analytics.LogEvent("Public Profile", analyticsProperties);
        // Analytics is logged before the page exists; ShowInstance then defers the real work until
        // service status data is available.
        var instance = CreateInstance();
        instance.ShowInstance(userId, avatarFrame);
    }

    [Inject]
    public void InjectDependencies(ThirdPartyServiceStatus serviceStatus)
    {
        this.serviceStatus = serviceStatus;
    }

    public void OnFollowToggled()
    {
        // ToggleFollow receives the state from before the toggle, and the local flag is flipped
        // right after, so the buttons swap at once without a new fetch.
        FriendManager.ToggleFollow(new FriendProfile
        {
            UserID = publicProfile.ID,
            Following = publicProfile.Following
        }, "Public Profile", null);

        //Now the user shows as the opposite.
        publicProfile.Following = !publicProfile.Following;
        InitializeFollowButtons();
    }

    /// <summary>
    /// Resets the view before a new fetch: hides the current tab, shows the loading indicator,
    /// hides both follow buttons and destroys the previous instrument buttons.
    /// </summary>
    private void Clear()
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

    private void ShowInstance(string userId, string avatarFrame = null)
    {
        // Make sure you can view the menu first
        ServiceStatusExt.WithData(serviceStatus, status =>
        {
            Clear();
            UserID = userId;
            NameLabel.text = avatarFrame;
            Open();
            var profileReq = new ApiRequest(string.Format("/profile/{0}", userId), BestHTTP.HTTPMethods.Get, null, true);
            // Exclude youtube profiles if required
            if (!status.YouTubeContent)
            {
                // Without YouTube content allowed, the request carries exclude_link_type=youtube.
                profileReq.AddParameter("exclude_link_type", "youtube");
            }
            // The response is handled by OnProfileFetched.
            profileReq.Execute<PublicProfileData>(OnProfileFetched);
        });
    }

    private void OnProfileFetched(ApiResponse<PublicProfileData> r)
    {
        // Unity's overloaded equality makes a destroyed page compare equal to null, so a response
        // that arrives after the page is gone is dropped.
        if (this == null) return;

        // On failure, the page shows the popup and closes; no instruments or tabs are built.
        if (!r.IsSuccess)
        {
            GenericErrorPopup.Show("Could not load this profile either because it is private or the user no longer exists.", null);
            Close();
            return;
        }

        publicProfile = r.Data;
        NameLabel.text = publicProfile.Username;

        InitializeInstruments();
    }

    private void InitializeFollowButtons()
    {
        // Example: own profile gives canFollow false, so both buttons are hidden. A private
        // profile that is not followed also hides both. A public profile that is not followed
        // shows Follow, and a followed one shows Unfollow. At most one button is ever visible.
        bool canFollow = publicProfile.ID != ProfileManager.CurrentProfileId;
        bool canSeeStats = !publicProfile.IsPrivate || publicProfile.Following;

        statsInstance.FollowButton.gameObject.SetActive(
            canFollow && canSeeStats && !publicProfile.Following);

        statsInstance.UnfollowButton.gameObject.SetActive(
            canFollow && canSeeStats && publicProfile.Following);
    }

    private void InitializeInstruments()
    {
        // Starts empty on each fetch; the old buttons were destroyed by Clear.
        instrumentButtons = new List<StudentInstrumentButton>();
        var instruments = new List<Instrument>();
        if (publicProfile.Levels != null)
        {
            // Candidates start as the instruments with skill levels; with no Levels the list
            // starts empty.
            instruments.AddRange(publicProfile.Levels.Keys);
        }

        // On platforms not supporting voice, hide voice completely from the public tab.
        // We also hide it on voice platforms if voice recognition is completely disabled.
        var disallowInstruments = new List<Instrument>();
        if (!PlatformDefines.VoicePlatforms || !VariableDeclarations.Voice.AllowAccess)
        {
            disallowInstruments.Add(Instrument.Voice);
        }


        /* Here's the business logic for showing the instruments:
         *
         * If the user has played an instrument, pick all allowed instruments that the
         * player has played more than zero notes on, order them by the amount of notes played, and show them
         * with the user's most played instrument at the left.
         *
         * Otherwise, show the instruments the user has skill levels on, or guitar if there are none. */

        List<Instrument> sortedInstruments = null;
        if (publicProfile.Stats != null)
        {
            // Example: Levels has Guitar, Bass and Voice, and Stats counts are Bass 1200, Guitar
            // 500, Voice 0. The result is [Bass, Guitar]; Voice drops out for having zero notes.
            // Instruments absent from Stats are dropped too.
            sortedInstruments = instruments.Where(x => publicProfile.Stats.ContainsKey(x) && publicProfile.Stats[x].SuccessfulNoteAndChordCount > 0)
                                           .Except(disallowInstruments)
                                           .OrderByDescending(x => publicProfile.Stats[x].SuccessfulNoteAndChordCount).ToList();
        }

        // When no candidate has a positive count, the Levels keys are kept as they were.
        if (sortedInstruments != null && sortedInstruments.Count > 0)
        {
            instruments = sortedInstruments;
        }

        // The Guitar fallback guarantees at least one button, so First() below always has an
        // element.
        if (instruments.Count == 0)
        {
            instruments.Add(Instrument.Guitar);
        }

        foreach (var instrument in instruments)
        {
            // Buttons are created in list order, so the most-played instrument gets the first
            // button.
            var btn = InstantiateExtensions.InstantiateAndPrepare(InstrumentSelector, InstrumentButtonPrefab, false, null);
            btn.SelectedColor = Color.white;
            btn.UnselectedColor = Colors.Grey5;
            btn.Instrument = instrument;
            btn.Selected = false;
            // Each button calls back with its own instrument.
            btn.Callback = SelectInstrument;
            instrumentButtons.Add(btn);
        }

        // We should not get an empty instruments list by now.
        SelectInstrument(instrumentButtons.First().Instrument);
    }

    /// <summary>
    /// Marks only the matching button as selected, stores the instrument and rebuilds tabs and
    /// stats through Populate.
    /// </summary>
    private void SelectInstrument(Instrument instrument)
    {
        foreach (var instrumentButton in instrumentButtons)
        {
            instrumentButton.Selected = instrumentButton.Instrument == instrument;
        }
        currentInstrument = instrument;

        Populate();
    }

    private bool SongListNonEmpty(List<Song> songList)
    {
        // Counts only songs for currentInstrument. A null list, or one with songs for other
        // instruments only, gets no tab.
        return songList != null && songList.Count(x => x.Instrument == currentInstrument) > 0;
    }

    private void Populate()
    {
        // Statistics is always the first tab; the song tabs are added only when they would show at
        // least one song. The whole set is replaced on every instrument change.
        var tabs = new List<MenuButtonAction>();
        tabs.Add(new OnClickMenuButtonAction("Statistics",
                              () => ShowTab(ShowStatistics)));

        if (SongListNonEmpty(publicProfile.History))
        {
            // The lambda reads publicProfile.History when the tab is clicked, not when the tab is
            // built.
            tabs.Add(new OnClickMenuButtonAction("History",
                                  () => ShowTab(() => ShowSongList(publicProfile.History))));
        }

        if (SongListNonEmpty(publicProfile.Favorites))
        {
            tabs.Add(new OnClickMenuButtonAction("Favorites",
                                  () => ShowTab(() => ShowSongList(publicProfile.Favorites))));
        }

        if (SongListNonEmpty(publicProfile.PublicUploads))
        {
            tabs.Add(new OnClickMenuButtonAction("User generated",
                                  () => ShowTab(() => ShowSongList(publicProfile.PublicUploads))));
        }

        ButtonManager.ReplaceButtons(tabs.ToArray());

        // No stats for this instrument passes null, and PublicProfileStats then hides its grid. No
        // levels passes a fresh empty dictionary, which PopulateStats fills with zeros.
        ProfileStats.InstrumentStats stats = publicProfile.Stats != null && publicProfile.Stats.ContainsKey(currentInstrument) ? publicProfile.Stats[currentInstrument] : null;
        Dictionary<MissionCategory, float> skillLevel = publicProfile.Levels != null && publicProfile.Levels.ContainsKey(currentInstrument) ? publicProfile.Levels[currentInstrument] : new Dictionary<MissionCategory, float>();
        statsInstance.PopulateStats(stats, skillLevel, currentInstrument, Content);
        statsInstance.PopulateImage(UserID);

        statsInstance.gameObject.SetActive(true);
        // Clearing the indicator here is what later lets ShowStatistics make the stats panel
        // visible.
        LoadingIndicator.SetActive(false);
    }

    private void ShowStatistics()
    {
        if (statsInstance == null)
        {
            // Placed under Content as the first sibling. The follow event is subscribed only here,
            // once, when the panel is created.
            statsInstance = InstantiateExtensions.InstantiateAndPrepare(Content, StatsTabPrefab, false, null);
            statsInstance.transform.SetAsFirstSibling();
            statsInstance.OnFollowToggled += OnFollowToggled;
        }

        CurrentTab = statsInstance.gameObject;
        // Hidden while a request is loading, to avoid flashing old stats before it comes back
        statsInstance.gameObject.SetActive(!LoadingIndicator.activeSelf);
        InitializeFollowButtons();
    }

    private void ShowSongList(IEnumerable<Song> songs)
    {
        // One song list view serves all three song tabs; each tab reinitializes it with its own
        // list, filtered to currentInstrument.
        CurrentTab = SongList.gameObject;
        CurrentTab.SetActive(true);
        // Lazy way to deal with issue that instruments aren't fetched
        // when stats tab is open instead of song tab
        SongList.Initialize(songs.Where(x => x.Instrument == currentInstrument));
    }
}
