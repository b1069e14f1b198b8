/*
 * A search page that connects a SearchInputField to a song list view, which also serves as the
 * filtered view. Awake hands the field three callbacks. Phrase changes set the list's search
 * phrase, and a cleared field resets the results. The filter button opens SongFilterMenuPage,
 * whose result applies the filters and reloads. Going back cancels loading, waits for it to stop,
 * plays the field's closing animation and only then closes the page.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TopSearchMenuPage : SimpleMenuPage<TopSearchMenuPage>
{
    [SerializeField]
    private SearchInputField searchInputField;

    [SerializeField]
    private SongListView songListView;

    /// <summary>
    /// The same object as songListView, assigned in Awake and used through its filtering members.
    /// </summary>
    private FilteredSongListView filteredSongListView;
    private string searchPhrase;

    public static void ShowVoiceSongs()
    {
        var searchMenu = CreateInstance();

        searchMenu.Open();
        // Called after Open, since it relies on filteredSongListView being set in Awake.
        searchMenu.VoiceRangeSearch();
    }

    public void VoiceRangeSearch()
    {
        var pitchFilters = new List<SongFilterOption>();
        pitchFilters.Add(SongFilterOption.PitchRangeMatch);
        // Applies only the pitch-range match filter, then resets the list out of search mode. The
        // filter button highlight reflects whether any filter is selected.
        filteredSongListView.SetPitchRangeFilters(pitchFilters, true);

        ResetResultList();

        this.songListView.IsInSearchMode = true;
        searchInputField.HighlightFilters(filteredSongListView.IsFilterSelected);
    }

    public override void OnBackPressed()
    {
        CollectionMenuPage.Hide();

        // Cancel ongoing service requests
        songListView.CancelLoading();

        StopCoroutine(WaitUntilLoadingFinished());
        StartCoroutine(WaitUntilLoadingFinished());
    }

    IEnumerator WaitUntilLoadingFinished()
    {
        // Polls once per frame until the list stops loading.
        while (this.songListView.IsLoading)
        {
            yield return null;
        }

        // The page closes only after the closing animation, through OnSearchFieldClosed.
        searchInputField.ResizeInputField(true, this.OnSearchFieldClosed);
    }

    public void RetrySearch()
    {
        ResetResultList();
        songListView.SearchPhrase = searchInputField.SearchPhrase;
        songListView.IsInSearchMode = true;
        filteredSongListView.Reload();
    }

    public void ShowCollectionSearchResults()
    {
        CollectionSearchMenuPage.Show(songListView.SearchPhrase);
    }

    private void OnSearchFieldClosed()
    {
        base.OnBackPressed();
    }

    public void SetupContentDataSelectionCallback(System.Action<ISongInfo> callback)
    {
        songListView.OnRowInitialized = (row, _) => row.OnContentDataSelection = callback;
    }

    private bool OnSearchPhraseChanged(string searchPhrase)
    {
        // Example: "abc" followed by "abc" returns false and changes nothing. An empty phrase
        // always passes and is stored. The result flows back through the field's search callback.
        if (string.Equals(this.searchPhrase, searchPhrase) && searchPhrase.Length > 0)
            return false;
        this.searchPhrase = searchPhrase;
        this.songListView.IsInSearchMode = true;
        this.songListView.SearchPhrase = searchPhrase;
        return true;
    }

    private void ResetResultList()
    {
        // Hide bottom buttons before resetting song list and calling
        // SongListItemController.OnDisable.
        CollectionMenuPage.Hide();

        // An empty stored phrase ensures the next non-empty phrase is accepted by
        // OnSearchPhraseChanged.
        searchPhrase = string.Empty;
        this.songListView.IsInSearchMode = false;
        this.songListView.ClearSearchResults();
    }

    private void ShowFilterScreen()
    {
        // The filter screen cannot open while the list is loading.
        if (this.songListView.IsLoading) return;

        SongFilterMenuPage.Show(filteredSongListView, UpdateFilters);
    }

    private void UpdateFilters(
        MinMaxSlider levelSlider, int? ratingLevel,
        List<SongFilterOption> difficultyFilters,
        List<SongFilterOption> backingTrackFilters,
        List<SongFilterOption> pitchRangeFilters)
    {
        filteredSongListView.SetLevelFilter((int)levelSlider.LowerValue, (int)levelSlider.UpperValue, false);
        // A null rating or one of 0 or less both become null.
        filteredSongListView.SetRatingLevel(ratingLevel.HasValue && ratingLevel > 0 ? ratingLevel : null, false);
        filteredSongListView.SetSongTypeFilters(difficultyFilters, false);
        filteredSongListView.SetBackingTrackFilters(backingTrackFilters, false);
        filteredSongListView.SetPitchRangeFilters(pitchRangeFilters, false);

        // Filters are set first, then the list is reset. The phrase is then taken again from the
        // field, and a single Reload runs with everything applied.
        this.ResetResultList();

        searchPhrase = this.searchInputField.SearchPhrase;
        this.songListView.SearchPhrase = searchPhrase;
        this.songListView.IsInSearchMode = true;

        filteredSongListView.Reload();
        searchInputField.HighlightFilters(filteredSongListView.IsFilterSelected);
    }

    protected override void Awake()
    {
        base.Awake();

        this.searchInputField.InjectDependencies(
            this.OnSearchPhraseChanged,
            this.ResetResultList,
            this.ShowFilterScreen);

        // This assignment compiles only because SongListView is a FilteredSongListView.
        this.filteredSongListView = songListView;

        // Initialize default filter levels (0-15) for song browser search. Search results
        // may be filtered but no level filter is shown in Search filtering UI as default.
        filteredSongListView.SetLevelFilter(0, 15, false);
    }
}
