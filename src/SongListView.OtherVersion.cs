/*
 * Drives a scrollable song list that shows either a home listing or search results. A search
 * phrase schedules a delayed reload, and songs are then fetched with a filter dictionary built
 * from the inherited filter options. In preview mode the results fill a five-row song section and,
 * for plucked string instruments, a five-row video section. Each section's show-more callback
 * leaves preview mode and reloads into a full paged list of songs or videos. ShowMore loads the
 * collections list first when it should be shown, and only fetches songs or videos if that load
 * succeeds. The paging offset, the video page token and the mode flags are shared by these
 * callbacks and are reset by Reload and ResetSearchModes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Privaren.Eval;

public class SongListView : FilteredSongListView
{
    /// <summary>
    /// Seconds to wait after a phrase change before the search reload runs.
    /// </summary>
    private const float SearchSubmitDelay = 0.1f;

    /// <summary>
    /// Rows created in each preview section, and the page size requested while previewing.
    /// </summary>
    private const int PreviewListLength = 5;
    private const int TopSongMaximumCountForVideos = 5;

    [SerializeField]
    private Fader noResultsSearch;
    [SerializeField]
    private Text noResultsSearchTerm;
    [SerializeField]
    private CollectionsList collectionsListPrefab;
    [SerializeField]
    private SongListHeader songListHeaderPrefab;
    [SerializeField]
    private SongListResultCountRow countRowPrefab;
    [SerializeField]
    private ContentListSection contentListSectionPrefab;

    private SongListResultCountRow countRowInstance;
    /// <summary>
    /// Set once the full video list is opened from the video preview; ShowMore then calls
    /// LoadMoreVideos instead of LoadMoreSongs.
    /// </summary>
    private bool isInVideoMode = false;
    /// <summary>
    /// Song paging offset taken from each result; 0 is the first page, and -1 (set by
    /// ClearSearchResults) stops ShowMore from fetching until Reload sets it back to 0.
    /// </summary>
    private int nextSkip = 0;
    /// <summary>
    /// Token from the last video result; null asks for the first page, and the full video list
    /// reports more items while it is non-null.
    /// </summary>
    private string nextVideoPageToken = null;

    /// <summary>
    /// Once non-null, IsYouTubeQueryWanted returns false, so the preview video fetch runs at most
    /// once per Reload, which clears it.
    /// </summary>
    private List<Instance<Video>> videoSearchResults = null;
    private CollectionsList collectionsListInstance;
    private ContentListSection songPreviewSection;
    private ContentListSection videoPreviewSection;
    private SongListHeader songListHeader;

    /// <summary>
    /// Only set by CancelLoading and never cleared in this class; once true, fetching stops and
    /// collections stay hidden.
    /// </summary>
    private bool isLoadingCancelled;
    private string searchPhrase;
    /// <summary>
    /// True while search shows the short preview sections rather than the full paged list.
    /// </summary>
    private bool isInPreviewMode = true;

    private FetchSongsType songPageType = FetchSongsType.Home;

    /// <summary>
    /// Derived from whether the loading indicator is active, not from a separate flag.
    /// </summary>
    public bool IsLoading
    {
        get
        {
            return LoadingIndicator.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Collections show outside search or during the search preview, and only if the list exists
    /// and loading was not cancelled.
    /// </summary>
    public bool ShouldShowCollections
    {
        get
        {
            return collectionsListInstance != null && (!IsInSearchMode || isInPreviewMode) && !isLoadingCancelled;
        }
    }

    public bool IsInSearchMode { get; set; }

    /// <summary>
    /// Assigning goes through UpdateSearchPhrase, so it can schedule a delayed search.
    /// </summary>
    public string SearchPhrase
    {
        get
        {
            return searchPhrase;
        }

        set
        {
            UpdateSearchPhrase(value);
        }
    }

    /// <summary>
    /// Creates the collections list as the last child of the scroll content, plus the hidden
    /// preview sections; later methods rely on all three existing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        collectionsListInstance = ScrollRect.content.InstantiateAndPrepare(collectionsListPrefab);
        collectionsListInstance.gameObject.SetActive(ShouldShowCollections);
        collectionsListInstance.transform.SetAsLastSibling();
        CreatePreviewSections();
    }

    /// <summary>
    /// Skips the reload when the same page type already has items; otherwise ResetSearch(true)
    /// clears the search and reloads for the new type.
    /// </summary>
    public void Show(FetchSongsType type)
    {
        if (songPageType == type && Items.Count > 0)
        {
            return;
        }

        songPageType = type;

        ResetSearch(true);
    }

    /// <summary>
    /// Resets paging and hides the preview and collection views before the base reload, so it
    /// starts from the first song page with no stale sections.
    /// </summary>
    public override void Reload()
    {
        collectionsListInstance.ResetLoadStatus();
        nextSkip = 0;
        videoSearchResults = null;
        songPreviewSection.gameObject.SetActive(false);
        videoPreviewSection.gameObject.SetActive(false);
        collectionsListInstance.gameObject.SetActive(false);
        base.Reload();
    }

    public void CancelLoading()
    {
        isLoadingCancelled = true;
    }

    /// <summary>
    /// Null and empty count as equal, so changing from null to "" returns early. For a non-empty
    /// phrase the callback rechecks searchPhrase, so a reset to empty within the delay skips both
    /// the reload and the analytics event.
    /// </summary>
    public void UpdateSearchPhrase(string phrase)
    {
        if ((string.IsNullOrEmpty(phrase) && string.IsNullOrEmpty(searchPhrase)) || phrase == searchPhrase)
        {
            return;
        }

        searchPhrase = phrase;
        // Each new phrase returns to preview mode and restarts video paging.
        ResetSearchModes();

        if (!string.IsNullOrEmpty(phrase))
        {
            this.SetTimeout(SearchSubmitDelay, () =>
            {
                if (searchPhrase == string.Empty)
                {
                    return;
                }

                Reload();
                AddAnalyticsEventOnSearch();
            });
        }
    }

    /// <summary>
    /// In search mode this clears the collections, reloads and leaves search mode; outside search
    /// mode it reloads only when forced.
    /// </summary>
    public void ResetSearch(bool forceReload = false)
    {
        searchPhrase = string.Empty;
        ResetSearchModes();
        if (IsInSearchMode)
        {
            collectionsListInstance.ResetLoadStatus();
            collectionsListInstance.Clear();
            Reload();
            IsInSearchMode = false;
        }
        else if (forceReload)
        {
            Reload();
        }
    }

    /// <summary>
    /// Setting nextSkip to -1 makes ShowMore end loading without fetching until a Reload; every
    /// section is emptied and an empty list with no further pages is shown.
    /// </summary>
    public void ClearSearchResults()
    {
        nextSkip = -1;
        songPreviewSection.Clear();
        songPreviewSection.gameObject.SetActive(false);
        videoPreviewSection.Clear();
        videoPreviewSection.gameObject.SetActive(false);
        UpdateSongListHeader(false);
        if (countRowInstance != null)
        {
            countRowInstance.gameObject.SetActive(false);
        }
        if (collectionsListInstance != null)
        {
            collectionsListInstance.Clear();
            collectionsListInstance.gameObject.SetActive(false);
        }
        Clear();
        ResetSearchModes();
        searchPhrase = string.Empty;
        ShowItems(new List<Instance<Song>>(), false);
    }

    /// <summary>
    /// When paging is finished or loading was cancelled, a null item list ends the load; otherwise
    /// songs or videos are fetched, after the collections when those are shown.
    /// </summary>
    public override void ShowMore()
    {
        if (nextSkip < 0 || isLoadingCancelled)
        {
            base.ShowItems(null, false);
        }
        else
        {
            base.ShowMore();

            if (ShouldShowCollections)
            {
                collectionsListInstance.gameObject.SetActive(true);
                collectionsListInstance.Load(songPageType, (bool success) =>
                {
                    if (success)
                    {
                        if (isInVideoMode)
                        {
                            LoadMoreVideos();
                        }
                        else
                        {
                            LoadMoreSongs();
                        }
                    }
                    else
                    {
                        // A failed collections load ends the load with no items and skips the song
                        // or video fetch.
                        base.ShowItems(null, false);
                    }
                });
            }
            else
            {
                collectionsListInstance.gameObject.SetActive(false);
                if (isInVideoMode)
                {
                    LoadMoreVideos();
                }
                else
                {
                    LoadMoreSongs();
                }
            }
        }
    }

    public void ShowView(bool value)
    {
        ScrollRect.gameObject.SetActive(value);
    }

    public GameObject GetCollectionItemForGuide()
    {
        return collectionsListInstance.GetCollectionItemForGuide();
    }

    public CollectionGridItem GetCollectionItemByReference(string reference)
    {
        return collectionsListInstance.GetCollectionItemByReference(reference);
    }

    private void ResetSearchModes()
    {
        isInPreviewMode = true;
        isInVideoMode = false;
        nextVideoPageToken = null;
    }

    /// <summary>
    /// Outside search mode no songs are fetched and an empty list is shown. In preview both
    /// sections are marked loading and registered before the fetch, which asks for 5 songs instead
    /// of PageSize; ShowMoreFinished handles the response.
    /// </summary>
    private void LoadMoreSongs()
    {
        if (isLoadingCancelled)
        {
            ShowItems(new List<Instance<Song>>(), false);
        }
        else if (IsInSearchMode)
        {
            var pageSize = isInPreviewMode ? PreviewListLength : PageSize;

            if (isInPreviewMode)
            {
                songPreviewSection.IsLoading = true;
                videoPreviewSection.IsLoading = true;
                AddLoadable(songPreviewSection);
                AddLoadable(videoPreviewSection);
            }

            var filters = PopulateFilters();

            SongDataManager.FetchSongsBySearch(searchPhrase, nextSkip, pageSize, ShowMoreFinished, filters);
        }
        else
        {
            UpdateSongListHeader(false);
            ShowItems(new List<Instance<Song>>(), false);
        }
    }

    /// <summary>
    /// Maps the selected filter options to request keys. For example, Audio and UserCreated
    /// selected, the licensed feature unavailable, levels 0 to 15 and no rating give "audio" true,
    /// "types" as the user type number in text, and "licensed" false. The "licensed" key is added
    /// in every case.
    /// </summary>
    private Dictionary<string, object> PopulateFilters()
    {
        var filters = new Dictionary<string, object>();

        if (BackingTrackFilterOptions.Contains(FilterOption.Audio))
        {
            filters.Add("audio", true);
        }

        if (BackingTrackFilterOptions.Contains(FilterOption.Video))
        {
            filters.Add("video", true);
        }

        if (SongTypeFilterOptions.Contains(FilterOption.UserCreated))
        {
            filters.Add("types", ((int)SongType.User).ToString());
        }

        if (SongDataManager.IsLicensedSongFeatureAvailable())
        {
            if (SongTypeFilterOptions.Contains(FilterOption.PremiumPlus))
            {
                filters.Add("licensed", true);
            }
            else
            {
                // The key is still present, with a null value, when the feature is available but
                // PremiumPlus is not selected.
                filters.Add("licensed", null);
            }
        }
        else
        {
            filters.Add("licensed", false);
        }

        if (PitchRangeFilterOptions.Contains(FilterOption.PitchRangeMatch))
        {
            var lowestMidiValue = VoiceRange.VoiceLowestMidiValue;
            var highestMidiValue = VoiceRange.VoiceHighestMidiValue;

            // A non-positive bound leaves out the pitch range key.
            if (lowestMidiValue > 0 && highestMidiValue > 0)
            {
                filters.Add("pitch_range", string.Format("{0},{1}", lowestMidiValue, highestMidiValue));
            }
        }

        // When both are selected, the challenge filter wins and syllabus is not sent.
        if (SongTypeFilterOptions.Contains(FilterOption.InChallenge))
        {
            filters.Add("challenge", true);
        }
        else if (SongTypeFilterOptions.Contains(FilterOption.InSyllabus))
        {
            filters.Add("syllabus", true);
        }

        // Level keys are sent only when they narrow the range, i.e. a minimum above 0 or a maximum
        // below 15.
        if (MinLevel > 0)
        {
            filters.Add("min_level", MinLevel);
        }

        if (MaxLevel < 15)
        {
            filters.Add("max_level", MaxLevel);
        }

        if (RatingLevel != null)
        {
            filters.Add("average_rating", (float)RatingLevel);
        }

        return filters;
    }

    /// <summary>
    /// Fetches a full page using the stored token; does nothing outside search mode or after
    /// cancelling.
    /// </summary>
    private void LoadMoreVideos()
    {
        if (IsInSearchMode && !isLoadingCancelled)
        {
            SongDataManager.FetchYouTubeVideosBySearch(searchPhrase, PageSize, nextVideoPageToken, ShowVideosFinished);
        }
    }

    /// <summary>
    /// Counts the songs that pass IsTopSong and compares the count with the threshold; with a
    /// threshold of 5, exactly five top songs returns true. A null list returns false.
    /// </summary>
    private bool HasTopSongs(List<Song> searchResults, int maxResultCountHavingTopSongs)
    {
        if (searchResults == null)
        {
            return false;
        }

        var cTopSongs = 0;
        for (var i = 0; i < searchResults.Count; i++)
        {
            if (IsTopSong(searchResults[i]))
            {
                cTopSongs++;
            }
        }

        return cTopSongs >= maxResultCountHavingTopSongs;
    }

    /// <summary>
    /// Video previews are requested only for a plucked string instrument, in preview mode, once per
    /// reload, for a non-null song result and a non-empty phrase.
    /// </summary>
    private bool IsYouTubeQueryWanted(DTOs.Paginated<Instance<Song>> result)
    {
        if (!InstrumentEx.IsPluckedStringInstrument(ProfileManager.CurrentInstrument))
        {
            return false;
        }

        if (isInPreviewMode == false)
        {
            return false;
        }

        if (videoSearchResults != null)
        {
            return false;
        }

        if (result == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(searchPhrase))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires a rating of at least 3 and audio, so unrated songs never count.
    /// </summary>
    private bool IsTopSong(Song song)
    {
        return song.SongMeta.AverageRating.HasValue &&
            song.SongMeta.AverageRating.Value >= 3f &&
            song.ContainsAudio;
    }

    /// <summary>
    /// Handles the song response in order: analytics, paging, header, collections, the count row,
    /// then rows in the preview section or the full list, then the choice of video fetch. The song
    /// section's loading flag is cleared last.
    /// </summary>
    private void ShowMoreFinished(DTOs.Paginated<Instance<Song>> result)
    {
        int songTotalCount = 0;
        int collectionTotalCount = 0;
        if (result != null)
        {
            // nextSkip is still the requested offset here, so the results event fires only for the
            // first page of a search.
            if (nextSkip == 0 && IsInSearchMode)
            {
                var searchPhraseValue = searchPhrase ?? string.Empty;
                AdjustTAatAnalytics.AddEventSearchResults(searchPhraseValue, result.Songs.Count);
            }

            nextSkip = result.NextSkip;

            if (IsInSearchMode)
            {
                if (result.TotalCount > 0)
                {
                    UpdateSongListHeader(true);
                }
                else
                {
                    UpdateSongListHeader(false);
                }

                // Treated as 0 when Collections or its Items is null.
                var collectionsCount = result.Collections == null || result.Collections.Items == null ? 0 : result.Collections.Items.Count;
                if (collectionsCount > 0)
                {
                    if (ShouldShowCollections)
                    {
                        collectionsListInstance.ShowCollectionSearchPreview(result.Collections.Items);
                    }
                }
                else
                {
                    collectionsListInstance.Clear();
                }
                songTotalCount = result.TotalCount;
                // The server's collection total is used only when items were returned.
                collectionTotalCount = collectionsCount == 0 ? 0 : result.Collections.TotalCount;

                // If no collections were found, hide the list. Collections may be empty if they are filtered out.
                // When collections cannot be found, result.Collections is null. 
                if (!collectionsListInstance.HasLoadedCollections && collectionsCount == 0)
                {
                    collectionsListInstance.gameObject.SetActive(false);
                }
            }
        }

        if (result != null)
        {
            UpdateResultCountRow(songTotalCount, collectionTotalCount);
        }

        if (result == null)
        {
            // With a null result nextSkip is not updated, so the more-pages flag comes from the
            // offset that was requested.
            ShowItems(null, (nextSkip > 0));
        }
        else
        {
            var songResults = result.Songs.Cast<Instance<Song>>().ToList();
            if (isInPreviewMode)
            {
                // In preview the main list gets no rows; the songs fill the preview section's rows
                // instead.
                ShowItems(new List<Instance<Song>>(), false);
                songPreviewSection.gameObject.SetActive(true);
                songPreviewSection.ShowMoreCallback = ShowFullSongResultList;
                songPreviewSection.Clear();
                foreach (var song in songResults)
                {
                    var row = songPreviewSection.PopulateRow(song);
                    if (row != null && OnRowInitialized != null)
                    {
                        OnRowInitialized(row, song);
                    }
                }
                // Stores how many results are not shown: a total of 23 with 5 shown gives 18,
                // while a total of 3 with 3 shown gives 0.
                songPreviewSection.TotalCount = result.TotalCount > songResults.Count ? result.TotalCount - songResults.Count : 0;
                ReOrderSections();
            }
            else
            {
                ShowItems(songResults, (nextSkip > 0));
            }
        }

        // When the video fetch runs, the video section stays loading until ShowVideosFinished
        // clears it; otherwise it is cleared here and the video count is set to 0.
        if (IsYouTubeQueryWanted(result))
        {
            SongDataManager.FetchYouTubeVideosBySearch(searchPhrase, PreviewListLength, null, ShowVideosFinished);
        }
        else
        {
            videoPreviewSection.IsLoading = false;
            UpdateVideoResultCountRow(0);
        }

        songPreviewSection.IsLoading = false;
    }

    /// <summary>
    /// Stores the next page token, then fills the preview rows or the full list. The count row gets
    /// the total only when items are present, and 0 for a null result.
    /// </summary>
    void ShowVideosFinished(DTOs.Paginated<Instance<Video>> result)
    {
        if (videoPreviewSection == null)
        {
            return;
        }

        var videoCount = 0;

        if (result != null)
        {
            nextVideoPageToken = result.NextPageToken;

            if (isInPreviewMode)
            {
                videoPreviewSection.gameObject.SetActive(true);
                videoPreviewSection.ShowMoreCallback = ShowFullVideoResultList;
                videoPreviewSection.Clear();
                foreach (var video in result.Items)
                {
                    var row = videoPreviewSection.PopulateRow(video);
                    if (row != null && OnRowInitialized != null)
                    {
                        OnRowInitialized(row, video);
                    }
                }
                AddLoadable(videoPreviewSection);
                // Same remaining-count rule as for the song section.
                videoPreviewSection.TotalCount = result.TotalCount > result.Items.Count ? result.TotalCount - result.Items.Count : 0;
                ReOrderSections();
            }
            else
            {
                UpdateSongListHeader(true);
                ShowItems(result.Items.Cast<Instance<Song>>().ToList(), nextVideoPageToken != null);
            }

            if (result.Items != null)
            {
                videoSearchResults = result.Items;
                videoCount += result.TotalCount;
            }
        }

        UpdateVideoResultCountRow(videoCount);
        videoPreviewSection.IsLoading = false;
    }

    /// <summary>
    /// Shown only in the full search list when no collections loaded and there are no items; the
    /// phrase is shown in quotes, with a note when filters are selected.
    /// </summary>
    protected override void ShowNoResults()
    {
        if (IsInSearchMode && !isInPreviewMode)
        {
            if (!collectionsListInstance.HasLoadedCollections && Items.Count <= 0)
            {
                noResultsSearch.Show();
                noResultsSearchTerm.text = "’" + searchPhrase + "’";

                if (IsFilterSelected)
                {
                    noResultsSearchTerm.text += " and the filters you selected";
                }

                if (countRowInstance != null)
                {
                    countRowInstance.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides the count row as well as the message.
    /// </summary>
    protected override void HideNoResults()
    {
        noResultsSearch.Hide();
        if (countRowInstance != null)
        {
            countRowInstance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Callback for the song section's show-more; the guard lets it act only from preview, and
    /// Reload then fetches full pages.
    /// </summary>
    private void ShowFullSongResultList()
    {
        if (isInPreviewMode == false)
        {
            return;
        }

        isInPreviewMode = false;
        Reload();
    }

    /// <summary>
    /// Also sets video mode, so the following ShowMore calls LoadMoreVideos.
    /// </summary>
    private void ShowFullVideoResultList()
    {
        if (isInPreviewMode == false)
        {
            return;
        }

        isInPreviewMode = false;
        isInVideoMode = true;
        Reload();
    }

    /// <summary>
    /// Creates the count row on first use and moves it to the first child each time; the level
    /// filter is shown only when LevelRange reports it enabled.
    /// </summary>
    private void UpdateResultCountRow(int songCount, int collectionCount)
    {
        if (countRowInstance == null)
        {
            countRowInstance = ScrollRect.content.InstantiateAndPrepare(countRowPrefab);
        }

        countRowInstance.gameObject.SetActive(true);
        countRowInstance.transform.SetAsFirstSibling();

        countRowInstance.SongCount = songCount;
        countRowInstance.CollectionCount = collectionCount;

        if (LevelRange.IsFilterEnabled(MinLevel, MaxLevel))
        {
            countRowInstance.SetFilter(MinLevel, MaxLevel);
        }
        else
        {
            countRowInstance.IsFilterActive = false;
        }
    }

    /// <summary>
    /// Updates only the video count, leaving the song and collection counts as they were.
    /// </summary>
    private void UpdateVideoResultCountRow(int videoCount)
    {
        if (countRowInstance == null)
        {
            countRowInstance = ScrollRect.content.InstantiateAndPrepare(countRowPrefab);
        }

        countRowInstance.gameObject.SetActive(true);
        countRowInstance.transform.SetAsFirstSibling();

        countRowInstance.VideoCount = videoCount;

        if (LevelRange.IsFilterEnabled(MinLevel, MaxLevel))
        {
            countRowInstance.SetFilter(MinLevel, MaxLevel);
        }
        else
        {
            countRowInstance.IsFilterActive = false;
        }
    }

    /// <summary>
    /// Created on first use under the collections list's parent. It is hidden in preview mode,
    /// where each section has its own header, and its text depends on video mode.
    /// </summary>
    private void UpdateSongListHeader(bool visible)
    {
        if (songListHeader == null)
        {
            songListHeader = collectionsListInstance.transform.parent.InstantiateAndPrepare(songListHeaderPrefab);
        }

        if (!visible || isInPreviewMode)
        {
            songListHeader.gameObject.SetActive(false);
            return;
        }

        songListHeader.gameObject.SetActive(true);
        var text = isInVideoMode ? "Results from YouTube" : "Songs on Privaren";
        songListHeader.Text = text.ToUpper();
    }

    /// <summary>
    /// Both sections come from the same prefab with five rows each; the song section is placed
    /// first and the video section directly after it.
    /// </summary>
    private void CreatePreviewSections()
    {
        songPreviewSection = ScrollRect.content.InstantiateAndPrepare(contentListSectionPrefab);
        videoPreviewSection = ScrollRect.content.InstantiateAndPrepare(contentListSectionPrefab);

        AddSongRowsToSection(songPreviewSection, PreviewListLength);
        AddSongRowsToSection(videoPreviewSection, PreviewListLength);

        songPreviewSection.HeaderText = "Songs on Privaren".ToUpper();
        songPreviewSection.ShowMoreText = "Show more results from Privaren";

        videoPreviewSection.HeaderText = "Results from YouTube".ToUpper();
        videoPreviewSection.ShowMoreText = "Show more results from YouTube";

        songPreviewSection.transform.SetAsFirstSibling();
        videoPreviewSection.transform.SetSiblingIndex(songPreviewSection.transform.GetSiblingIndex() + 1);

        songPreviewSection.gameObject.SetActive(false);
        videoPreviewSection.gameObject.SetActive(false);
    }

    private void AddSongRowsToSection(ContentListSection section, int countOfRows)
    {
        for (var i = 0; i < countOfRows; ++i)
        {
            section.AddRow(section.transform.InstantiateAndPrepare(RowPrefab).transform);
        }
    }

    /// <summary>
    /// The count row also moves itself to the first child, so this puts the song section back in
    /// first place and the video section directly after it.
    /// </summary>
    private void ReOrderSections()
    {
        songPreviewSection.transform.SetAsFirstSibling();
        videoPreviewSection.transform.SetSiblingIndex(songPreviewSection.transform.GetSiblingIndex() + 1);
    }

    /// <summary>
    /// Sends an empty string when the phrase is null, together with the current filter settings.
    /// </summary>
    private void AddAnalyticsEventOnSearch()
    {
        var searchPhraseValue = searchPhrase ?? string.Empty;
        AdjustTAatAnalytics.AddEventSearchSongList(searchPhraseValue, GetSongTypeOptionsString(), GetBackingTrackOptionsString(), MinLevel, MaxLevel, RatingLevel);
    }
}
