/*
 * Hosts song search. A SearchInputField feeds phrase, reset and filter-screen callbacks into this
 * page, which passes the phrase and filters to the song list and reloads it. The same SongListView
 * object is also held as filteredSongListView, so filter setters and reloads act on the list that
 * shows results. ShowVoiceSongs opens the page preset to a pitch-range filter. Going back cancels
 * loading, waits until the list stops loading, and shrinks the search field before the base back
 * handling runs.
 */
using System.Collections;
using System.Collections.Generic;
using MusicRepresentations.Drawing.Instrument;
using UnityEngine;

public class TopSearchMenuPage : SimpleMenuPage<TopSearchMenuPage>
{
    [SerializeField]
    private SearchInputField searchInputField;
    [SerializeField]
    private SongListView songListView;

    /// <summary>
    /// Assigned in Awake from songListView and null before that.
    /// </summary>
    private FilteredSongListView filteredSongListView;

    /// <summary>
    /// Last phrase passed to the list; OnSearchPhraseChanged compares against it to skip repeats.
    /// </summary>
    private string searchPhrase;

    public static void ShowVoiceSongs()
    {
        CreateInstance(null);
        Instance.Open();
        Instance.VoiceRangeSearch();
    }

    public void VoiceRangeSearch()
    {
        List<PitchRange> pitchRange = new List<PitchRange>();
        pitchRange.Add(PitchRange.PitchRangeMatch);

        // Sets the filter and leaves the list cleared and in search mode; no reload is called
        // here.
        filteredSongListView.SetPitchRangeFilters(pitchRange, true);
        ResetResultList();
        songListView.IsInSearchMode = true;
        // The filter highlight mirrors whether any filter is now selected.
        searchInputField.HighlightFilters(filteredSongListView.IsFilterSelected);
    }

    public override void OnBackPressed()
    {
        CollectionMenuPage.Hide();
        songListView.CancelLoading();
        StopCoroutine(WaitUntilLoadingFinished());
        StartCoroutine(WaitUntilLoadingFinished());
    }

    private IEnumerator WaitUntilLoadingFinished()
    {
        // Checks once per frame; the shrink animation and the close start only after loading ends.
        while (songListView.IsLoading)
        {
            yield return null;
        }
        searchInputField.ResizeInputField(true, OnSearchFieldClosed);
    }

    public void RetrySearch()
    {
        // The reset clears searchPhrase, so the box's phrase is put back on the list only when a
        // filter is selected and the box has text.
        ResetResultList();

        // Clear for Empty result and has filter active
        if (filteredSongListView.IsFilterSelected && !string.IsNullOrEmpty(searchInputField.SearchPhrase))
        {
            songListView.SearchPhrase = searchInputField.SearchPhrase;
        }

        songListView.IsInSearchMode = true;
        filteredSongListView.Reload();
    }

    public void ShowCollectionSearchResults()
    {
        CollectionSearchMenuPage.Show(songListView.SearchPhrase);
    }

    /// <summary>
    /// Runs after the shrink animation completes, then defers to the base back handling.
    /// </summary>
    void OnSearchFieldClosed()
    {
        SongContextPopup.Hide();
        base.OnBackPressed();
    }

    public void SetupContentDataSelectionCallback(System.Action<SongData> onContentSelection)
    {
        // Every row the list initializes gets the same selection callback.
        this.songListView.OnRowInitialized = (listRow, data) =>
        {
            listRow.OnContentDataSelection = onContentSelection;
        };
    }

    bool OnSearchPhraseChanged(string searchPhrase)
    {
        // Returning false for a repeated phrase makes SearchInputField report that no new query
        // happened; an empty phrase also leaves search mode.
        if (this.searchPhrase == searchPhrase)
        {
            return false;
        }

        this.searchPhrase = searchPhrase;
        this.songListView.IsInSearchMode = !string.IsNullOrEmpty(searchPhrase);
        this.songListView.SearchPhrase = searchPhrase;

        return true;
    }

    void ResetResultList()
    {
        // Ensure collection menu is hidden
        CollectionMenuPage.Hide();

        searchPhrase = string.Empty;
        this.songListView.IsInSearchMode = false;
        this.songListView.ClearSearchResults();
    }

    void ShowFilterScreen()
    {
        // The filter screen does not open while the list is loading.
        var isLoading = songListView.IsLoading;
        if (isLoading)
        {
            return;
        }

        SongFilterMenuPage.Show(filteredSongListView, UpdateFilters);
    }

    void UpdateFilters(MinMaxSlider difficultyRange, int? ratingLevel, List<PitchRange> songTypesToExclude, List<PitchRange> pitchRangesToInclude,
        List<PitchRange> pitchRangesToShow)
    {
        filteredSongListView.SetLevelFilter((int)difficultyRange.LowerValue, (int)difficultyRange.UpperValue);
        // Null, or a rating of 0 or less, clears the rating filter; for example 3 passes 3 and 0
        // passes null.
        filteredSongListView.SetRatingLevel(ratingLevel > 0 ? ratingLevel : null);
        filteredSongListView.SetSongTypeFilters(songTypesToExclude);
        filteredSongListView.SetBackingTrackFilters(pitchRangesToInclude);
        filteredSongListView.SetPitchRangeFilters(pitchRangesToShow);

        // Reloads when there is a phrase or any filter; otherwise it only leaves search mode if
        // search mode was on.
        if (!string.IsNullOrEmpty(searchInputField.SearchPhrase) || filteredSongListView.IsFilterSelected)
        {
            ResetResultList();

            if (!string.IsNullOrEmpty(searchInputField.SearchPhrase))
            {
                searchPhrase = searchInputField.SearchPhrase;
                this.songListView.SearchPhrase = searchPhrase;
            }
            this.songListView.IsInSearchMode = true;
            filteredSongListView.Reload();
        }
        else if (songListView.IsInSearchMode)
        {
            ResetResultList();
        }

        searchInputField.HighlightFilters(filteredSongListView.IsFilterSelected);
    }

    protected override void Awake()
    {
        base.Awake();
        searchInputField.InjectDependencies(
            OnSearchPhraseChanged,
            ResetResultList,
            ShowFilterScreen
        );
        filteredSongListView = songListView;
        // Starting level range is 0 to 15.
        filteredSongListView.SetLevelFilter(0, 15);
    }
}
