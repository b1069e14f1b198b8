/*
 * Holds the level range, rating level and three option lists that narrow a paged song list, and
 * reports whether any of them is in effect. Each setter stores its value and, unless autoReload is
 * false, calls Reload so the list is rebuilt with the new filters. The option lists are created in
 * Awake, so the setters and IsFilterSelected need Awake to have run first. A caller changing
 * several filters can pass autoReload false to all but the last setter and reload only once.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FilteredSongListView : PagedListView<ContentListRow, RepertoireSong>
{
	public int MinLevel { get; private set; }

	public int MaxLevel { get; private set; }

	public int? RatingLevel { get; private set; }

	public List<SongFilterOption> SongTypeFilterOptions { get; private set; }

	public List<SongFilterOption> BackingTrackFilterOptions { get; private set; }

	public List<SongFilterOption> PitchRangeFilterOptions { get; private set; }

	public bool IsFilterSelected
	{
		get
		{
			return IsLevelFilterSelected() || IsRatingFilterSelected() || IsFilterOptionSelected();
		}
	}

	public void SetLevelFilter(int minLevel, int maxLevel, bool autoReload = true)
	{
		// Reloads only when the range really changes; passing the current min and max does
		// nothing, even with autoReload.
		if (MinLevel != minLevel || MaxLevel != maxLevel)
		{
			MinLevel = minLevel;
			MaxLevel = maxLevel;
			if (autoReload)
			{
				Reload();
			}
		}
	}

	public void SetRatingLevel(int? levelOrNull, bool autoReload = true)
	{
		// Unlike SetLevelFilter, this stores the value and reloads even when it is unchanged.
		RatingLevel = levelOrNull;
		if (autoReload)
		{
			Reload();
		}
	}

	public void SetSongTypeFilters(List<SongFilterOption> filters, bool autoReload = true)
	{
		// The given items are copied into the kept list instead of keeping the caller's list, so
		// later changes to the argument don't affect the filter.
		SongTypeFilterOptions.Clear();
		SongTypeFilterOptions.AddRange(filters);
		if (autoReload)
		{
			Reload();
		}
	}

	public void SetBackingTrackFilters(List<SongFilterOption> filters, bool autoReload = true)
	{
		BackingTrackFilterOptions.Clear();
		BackingTrackFilterOptions.AddRange(filters);
		if (autoReload)
		{
			Reload();
		}
	}

	public void SetPitchRangeFilters(List<SongFilterOption> filters, bool autoReload = true)
	{
		PitchRangeFilterOptions.Clear();
		PitchRangeFilterOptions.AddRange(filters);
		if (autoReload)
		{
			Reload();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		SongTypeFilterOptions = new List<SongFilterOption>();
		BackingTrackFilterOptions = new List<SongFilterOption>();
		PitchRangeFilterOptions = new List<SongFilterOption>();
	}

	protected string GetSongTypeOptionsString()
	{
		return GetOptionsAsString(SongTypeFilterOptions);
	}

	protected string GetBackingTrackOptionsString()
	{
		return GetOptionsAsString(BackingTrackFilterOptions);
	}

	private bool IsLevelFilterSelected()
	{
		return LevelRange.IsFilterEnabled(MinLevel, MaxLevel);
	}

	private bool IsRatingFilterSelected()
	{
		int? ratingLevel;
		// Only a rating above zero counts as a filter; null, zero or a negative value means no
		// rating filter.
		if (RatingLevel.HasValue)
		{
			ratingLevel = RatingLevel;
			return ratingLevel.HasValue && ratingLevel.GetValueOrDefault() > 0;
		}
		return false;
	}

	private bool IsFilterOptionSelected()
	{
		// Any song-type or backing-track option counts, but pitch-range options count only while
		// the current instrument is voice.
		if (SongTypeFilterOptions.Count <= 0 && BackingTrackFilterOptions.Count <= 0)
		{
			return ProfileManager.CurrentInstrument == Instrument.Voice && PitchRangeFilterOptions.Count > 0;
		}
		return true;
	}

	private string GetOptionsAsString(List<SongFilterOption> optionList)
	{
		if (optionList.Count == 0)
		{
			return string.Empty;
		}
		string text = string.Empty;
		foreach (SongFilterOption option in optionList)
		{
			// Each option's string form is followed by a space and the end is trimmed, so options
			// A and B give "A B".
			text = text + option + " ";
		}
		return text.Trim();
	}
}
