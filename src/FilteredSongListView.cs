/*
 * Holds the filter state of a paged song list: a level range, an optional rating and three lists
 * of filter options. Each setter can reload the list when asked, subclasses read these values when
 * they build their queries, and IsFilterSelected tells whether any filter narrows the results. The
 * option lists are created in Awake, so the setters need Awake to have run first.
 */
using System.Collections.Generic;

public abstract class FilteredSongListView : PagedListView<ContentListRow, IContentData> {
	public int MinLevel { get; private set; }
	public int MaxLevel { get; private set; }
	public int? RatingLevel { get; private set; }
	public List<SongFilterOption> SongTypeFilterOptions { get; private set; }
	public List<SongFilterOption> BackingTrackFilterOptions { get; private set; }
	public List<SongFilterOption> PitchRangeFilterOptions { get; private set; }

	/// <summary>
	/// True as soon as any one filter is in effect: the level range, a positive rating, or a
	/// non-empty option list.
	/// </summary>
	public bool IsFilterSelected {
		get {
			return IsLevelFilterSelected () || IsRatingFilterSelected () || IsFilterOptionSelected ();
		}
	}
	/// <summary>
	/// Unlike the other setters, this one returns without reloading when both bounds are unchanged.
	/// </summary>
	public void SetLevelFilter (int min, int max, bool reloadContent = true) {
		if (MinLevel == min && MaxLevel == max)
			return;

		MinLevel = min;
		MaxLevel = max;

		if (reloadContent)
			Reload ();
	}

	public void SetRatingLevel (int? ratingLevel, bool reloadContent = true) {
		RatingLevel = ratingLevel;
		if (reloadContent)
			Reload ();
	}

	/// <summary>
	/// Copies the given options into the view's own list in place of the earlier ones, so later
	/// edits to the caller's list do not reach the view.
	/// </summary>
	public void SetSongTypeFilters (List<SongFilterOption> filterOptions, bool reloadContent = true) {
		SongTypeFilterOptions.Clear ();
		SongTypeFilterOptions.AddRange (filterOptions);
		if (reloadContent)
			Reload ();
	}

	public void SetBackingTrackFilters (List<SongFilterOption> filterOptions, bool reloadContent = true) {
		BackingTrackFilterOptions.Clear ();
		BackingTrackFilterOptions.AddRange (filterOptions);
		if (reloadContent)
			Reload ();
	}

	public void SetPitchRangeFilters (List<SongFilterOption> filterOptions, bool reloadContent = true) {
		PitchRangeFilterOptions.Clear ();
		PitchRangeFilterOptions.AddRange (filterOptions);
		if (reloadContent)
			Reload ();
	}

	protected override void Awake () {
		base.Awake ();
		SongTypeFilterOptions = new List<SongFilterOption> ();
		BackingTrackFilterOptions = new List<SongFilterOption> ();
		PitchRangeFilterOptions = new List<SongFilterOption> ();
	}

	private bool IsLevelFilterSelected () {
		return LevelRange.IsFilterEnabled (MinLevel, MaxLevel);
	}

	private bool IsRatingFilterSelected () {
		// A null, zero or negative rating counts as no rating filter.
		return RatingLevel.HasValue && RatingLevel.Value > 0;
	}

	private bool IsFilterOptionSelected () {
		return SongTypeFilterOptions.Count > 0 || BackingTrackFilterOptions.Count > 0 || PitchRangeFilterOptions.Count > 0;
	}
}
