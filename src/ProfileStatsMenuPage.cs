/*
 * Profile page that shows the player's image and the stats for the current instrument. Awake
 * creates the stats tab hidden and subscribes to the stats-fetched and image-updated events;
 * OnDestroy removes both handlers. Each Open logs the screen, requests stats and refreshes the
 * header. When stats arrive, the handler unsubscribes itself, hides the loading indicator and
 * fills the tab, so only the first fetch fills it.
 */
using UnityEngine;

public class ProfileStatsMenuPage : TopMenuPage<ProfileStatsMenuPage>
{
    public PublicProfileStats StatsTabPrefab;
    public GameObject LoadingIndicator;

    private PublicProfileStats statsTab;

    protected override void Awake()
    {
        base.Awake();

        // Add profile and stats tab
        statsTab = ((RectTransform)Content.transform).InstantiateUGUI(StatsTabPrefab);
        // The image loads with false when the tab is created; later image updates pass true.
        statsTab.PopulateImage(ProfileManager.CurrentProfileId, false);
        statsTab.gameObject.SetActive(false);

        ProfileStatsFetcher.ProfileStatsFetchedEvent += ProfileStatsManager_ProfileStatsFetchedEvent;
        ProfileManager.OnProfileImageUpdated += ProfileManager_OnProfileImageUpdated;
    }

    protected override void OnDestroy()
    {
        ProfileStatsFetcher.ProfileStatsFetchedEvent -= ProfileStatsManager_ProfileStatsFetchedEvent;
        ProfileManager.OnProfileImageUpdated -= ProfileManager_OnProfileImageUpdated;
        base.OnDestroy();
    }

    protected override void Open()
    {
        base.Open();
        // Tracking
        AnalyticsService.LogScreen("Profile", null);

        SingletonBehaviour<ProfileManager>.Instance.StatsManager.FetchStats();

        ProfileHeader.RefreshView();
    }

    private void ProfileManager_OnProfileImageUpdated(Profile profile)
    {
        statsTab.PopulateImage(profile.Id, true);
    }

    private void ProfileStatsManager_ProfileStatsFetchedEvent()
    {
        // Because of this, stats fetched on a later Open do not refill the tab.
        ProfileStatsFetcher.ProfileStatsFetchedEvent -= ProfileStatsManager_ProfileStatsFetchedEvent;

        LoadingIndicator.SetActive(false);
        statsTab.gameObject.SetActive(true);
        statsTab.PopulateStats(SingletonBehaviour<ProfileManager>.Instance.StatsManager.Stats[ProfileManager.CurrentInstrument], SingletonBehaviour<ProfileManager>.Instance.Current.Levels, ProfileManager.CurrentInstrument, Content);
    }
}
