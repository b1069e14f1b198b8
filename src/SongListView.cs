/*
 * Drives the song search list. A typed phrase leads, after a short delay, to a reload. Each page
 * then loads a collections strip for the current page type first, and after that queries songs
 * using the inherited level, rating and option filters. Each server reply advances a skip offset,
 * fills a header, a collections preview and a result-count row, and passes the songs to the paged
 * base list. A skip of -1 or a cancel stops further pages, and without a phrase no songs are
 * shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UniRx;

public class SongListView : FilteredSongListView {
	private const float SearchSubmitDelay = 0.1f;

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

	private SongListResultCountRow countRowInstance;

	private bool isInSearchMode;
	/// <summary>
	/// Offset of the next song page. Reload sets it to 0 and each reply replaces it with the
	/// server's NextSkip. The -1 set by ClearSearchResults makes ShowMore return early until the
	/// next Reload.
	/// </summary>
	private int nextSkip = 0;
	private CollectionsList collectionsListInstance;
	private SongListHeader songListHeader;
	private string searchPhrase;
	// The page type the song page is shown with (set before it opens), so a load started before Show (the filter
	// panel's first range) is already of that page.
	private SongPageType songPageType = SongMenuPage.CurrentPage;

	/// <summary>
	/// Whether the list shows search results; each page load sets it again from the phrase.
	/// </summary>
	public bool IsInSearchMode {
		get {
			return isInSearchMode;
		}
		set {
			isInSearchMode = value;
		}
	}

	private bool isLoadingCancelled;

	/// <summary>
	/// Follows the base list's loading indicator; Show and Reload do nothing while it is active.
	/// </summary>
	public bool IsLoading {
		get {
			return LoadingIndicator.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// True once Awake has created the collections list, so from then on ShowMore loads collections
	/// before songs.
	/// </summary>
	public bool ShouldShowCollections {
		get {
			return collectionsListInstance != null;
		}
	}

	public string SearchPhrase {
		get {
			return searchPhrase;
		}

		set {
			UpdateSearchPhrase (value);
		}
	}

	protected override void Awake () {
		base.Awake ();

		collectionsListInstance = InstantiateExtensions.InstantiateAndPrepare<CollectionsList> (ScrollRect.content, collectionsListPrefab);
		collectionsListInstance.gameObject.SetActive (ShouldShowCollections);
	}

	/// <summary>
	/// Does nothing while a load runs or when this page type already has items. Otherwise it clears
	/// the phrase, and ResetSearch reloads whether or not the list was in search mode.
	/// </summary>
	public void Show (SongPageType page) {
		if (IsLoading || (songPageType == page && Items.Count > 0))
			return;
		songPageType = page;
		ResetSearch (true);
	}

	/// <summary>
	/// Resetting the collections' load status and the skip to 0 makes the next page start from the
	/// top.
	/// </summary>
	public override void Reload () {
		if (IsLoading)
			return;

		collectionsListInstance.ResetLoadStatus ();
		nextSkip = 0;
		base.Reload ();
	}

	public void UpdateSearchPhrase (string phrase) {
		// Search for empty string only when not previously searching.
		if (string.IsNullOrEmpty (phrase) && string.IsNullOrEmpty (searchPhrase))
			return;

		// Search for identical phrases only once.
		if (phrase == searchPhrase)
			return;

		searchPhrase = phrase;

		if (!string.IsNullOrEmpty (phrase)) {
			// The callback reads the field when it fires, so several changes within 0.1 s all
			// search for the latest phrase. A callback that fires while a load is running has its
			// Reload ignored, but it still logs the search.
			this.SafelyStartDelayedCoroutine ( SearchSubmitDelay, () => {
				// A phrase cleared during the delay cancels the search.
				if (searchPhrase == string.Empty)
					return;

				Reload ();
				SongAnalytics.SongsSearched (searchPhrase);
			});
		}

	}

	public void ResetSearch (bool reloadIfNoSearch = false) {
		searchPhrase = string.Empty;
		// In search mode the collections preview is emptied before reloading; outside it, a reload
		// happens only when the caller asks for one.
		if (isInSearchMode) {
			collectionsListInstance.ResetLoadStatus ();
			collectionsListInstance.Clear ();

			Reload ();
		} else if (reloadIfNoSearch) {
			Reload ();
		}
	}

	/// <summary>
	/// No further pages are fetched (the one in flight still ends); nothing clears this.
	/// </summary>
	public void CancelLoading () {
		isLoadingCancelled = true;
	}

	/// <summary>
	/// Empties the list: no more pages, no collections, header or count row, and an empty phrase.
	/// </summary>
	public void ClearSearchResults () {
		nextSkip = -1;
		collectionsListInstance.Clear ();
		collectionsListInstance.gameObject.SetActive (false);
		UpdateSongListHeader (false);
		if (countRowInstance != null)
			countRowInstance.gameObject.SetActive (false);
		Clear ();
		searchPhrase = string.Empty;
		ShowItems (new List<IContentData> (), false);
	}

	public override void ShowMore () {
		if (nextSkip < 0 || isLoadingCancelled)
			return;

		base.ShowMore ();

		// Songs load only after the collections for the current page type load successfully; a
		// failed collections load ends paging with a null page.
		if (ShouldShowCollections) {
			collectionsListInstance.gameObject.SetActive (true);
			collectionsListInstance.Load (songPageType, (loadedSuccessfully) => {
				if (loadedSuccessfully)
					LoadMoreSongs ();
				else
					ShowItems (null, false);
			});
		} else {
			collectionsListInstance.gameObject.SetActive (false);
			LoadMoreSongs ();
		}
	}

	public void ShowView (bool show) {
		ScrollRect.gameObject.SetActive (show);
	}

	public GameObject GetCollectionItemForGuide () {
		return collectionsListInstance.GetCollectionItemForGuide ();
	}

	private void LoadMoreSongs () {
		// Recomputed for every page, so the mode follows the current phrase and not what the
		// property was last set to.
		isInSearchMode = !string.IsNullOrEmpty (searchPhrase);

		if (isInSearchMode) {
			var backingTrack = BackingTrackFilterOptions.Contains (SongFilterOption.Audio);
			var backingVideo = BackingTrackFilterOptions.Contains (SongFilterOption.Video);
			var userCreated = SongTypeFilterOptions.Contains (SongFilterOption.UserCreated);

			// InChallenge outranks InSyllabus, which outranks the general query, and only the
			// general query passes UserCreated. For example, {InSyllabus, UserCreated} runs the
			// syllabus query with false.
			if (SongTypeFilterOptions.Contains (SongFilterOption.InChallenge)) {
				SongData.GetChallengeSongsCount (searchPhrase, nextSkip, PageSize, MinLevel, MaxLevel, ShowMoreFinished, RatingLevel, backingTrack, backingVideo, false);
			}
			else if (SongTypeFilterOptions.Contains (SongFilterOption.InSyllabus)) {
				SongData.GetSyllabusSongsCount (searchPhrase, nextSkip, PageSize, MinLevel, MaxLevel, ShowMoreFinished, RatingLevel, backingTrack, backingVideo, false);
			}
			else {
				SongData.GetSongsCount (searchPhrase, nextSkip, PageSize, MinLevel, MaxLevel, ShowMoreFinished, RatingLevel, backingTrack, backingVideo, userCreated);
			}

		} else {
			// With no phrase no songs are fetched: the header is hidden and an empty final page is
			// shown.
			UpdateSongListHeader (false);
			ShowItems (new List<IContentData> (), false);
		}
	}

	private void ShowMoreFinished (SongData.SongCountsList songData) {
		if (songData != null) {
			// nextSkip is still 0 only for the first page, so the result count is logged once per
			// search.
			if (nextSkip == 0 && isInSearchMode)
				SongAnalytics.SongsSearchResults (searchPhrase, songData.Songs.Count);
			
			nextSkip = songData.NextSkip;

			if (!string.IsNullOrEmpty (searchPhrase)) {
				if (songData.TotalCount > 0)
					UpdateSongListHeader (true);
				else
					UpdateSongListHeader (false);

				var collectionsCount = songData.Collections == null ? 0 : songData.Collections.Items.Count;
				if (collectionsCount > 0)
					collectionsListInstance.ShowCollectionSearchPreview (songData.Collections.Items);
				else
					collectionsListInstance.Clear ();

				UpdateResultCountRow (songData.TotalCount, songData.Collections == null ? 0 : songData.Collections.TotalCount);

				if (!collectionsListInstance.HasLoadedCollections && collectionsCount == 0) {
					collectionsListInstance.gameObject.SetActive (false);
				}
			}
		}

		// More pages are offered while the skip is positive; a null reply keeps the previous skip.
		if (songData == null)
			ShowItems (null, nextSkip > 0);
		else
			ShowItems (songData.Songs.Cast<IContentData> (), nextSkip > 0);
	}

	protected override void ShowNoResults () {
		if (isInSearchMode) {
			// The message appears only in search mode, and not when collections or songs are
			// already shown.
			if (collectionsListInstance.HasLoadedCollections || Items.Count > 0)
				return;
			noResultsSearch.Show ();
			// For the phrase blues with any filter set, this reads ’blues’ and the filters you
			// selected.
			noResultsSearchTerm.text = "’" + searchPhrase + "’";
			if (IsFilterSelected)
				noResultsSearchTerm.text += " and the filters you selected";
			if (countRowInstance != null)
				countRowInstance.gameObject.SetActive (false);
		}
	}

	protected override void HideNoResults () {
		// Also hides the count row, which only UpdateResultCountRow turns on again.
		noResultsSearch.Hide ();
		if (countRowInstance != null)
			countRowInstance.gameObject.SetActive (false);
	}

	private void UpdateResultCountRow (int songCount, int collectionCount) {
		if (countRowInstance == null)
			countRowInstance = InstantiateExtensions.InstantiateAndPrepare<SongListResultCountRow> (ScrollRect.content, countRowPrefab);

		countRowInstance.gameObject.SetActive (true);
		// Makes the row the first child of ScrollRect.content, so it comes before every other row.
		countRowInstance.transform.SetAsFirstSibling ();
		countRowInstance.SongCount = songCount;
		countRowInstance.CollectionCount = collectionCount;

		// The level line appears only when LevelRange reports the range as a real filter.
		if (LevelRange.IsFilterEnabled (MinLevel, MaxLevel))
			countRowInstance.SetFilter (MinLevel, MaxLevel);
		else
			countRowInstance.IsFilterActive = false;
	}

	private void UpdateSongListHeader (bool update) {
		if (songListHeader == null) {
			songListHeader = InstantiateExtensions.InstantiateAndPrepare<SongListHeader> (collectionsListInstance.transform.parent, songListHeaderPrefab);
		}

		if (!update) {
			songListHeader.gameObject.SetActive (false);
			return;
		}

		songListHeader.gameObject.SetActive (true);
		songListHeader.Text = "Songs";
	}
}
