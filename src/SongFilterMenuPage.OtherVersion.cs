/*
 * A menu page where the user edits the filters of a FilteredSongListView; the edited values go
 * back through a callback when it closes. Show picks the filter groups for the current instrument,
 * then SetupFilters rebuilds the option buttons and marks those already active in the list view.
 * Song-type and pitch-range groups allow one active button at a time, while the backing-track
 * group allows several. Close reads the slider, the rating control and the active buttons of each
 * group, passes them to the stored callback, and only then closes the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SongFilterMenuPage : SimpleMenuPage<SongFilterMenuPage>
{
	[SerializeField]
	private GameObject privarenLevelFilterRoot;

	[SerializeField]
	private GameObject pitchRangeFilterRoot;

	[SerializeField]
	private GameObject songTypeFilterRoot;

	[SerializeField]
	private GameObject backingTrackFilterRoot;

	[SerializeField]
	private MinMaxSlider levelFilter;

	[SerializeField]
	private RatingFilters ratingFilters;

	[SerializeField]
	private Transform pitchRangeOptionRoot;

	[SerializeField]
	private Transform songTypeOptionRoot;

	[SerializeField]
	private Transform backingTrackOptionRoot;

	[SerializeField]
	private FilterOptionButton optionPrefab;

	private List<FilterOptionButton> songTypeOptions;

	private List<FilterOptionButton> backingTrackOptions;

	private List<FilterOptionButton> pitchRangeOptions;

	/// <summary>
	/// Replaced by each Show and called on every Close.
	/// </summary>
	private CloseCallback<MinMaxSlider, int?, List<SongFilterOption>, List<SongFilterOption>, List<SongFilterOption>> onCloseCallback;

	public static void Show(FilteredSongListView filteredList, CloseCallback<MinMaxSlider, int?, List<SongFilterOption>, List<SongFilterOption>, List<SongFilterOption>> onCloseCallback)
	{
		SimpleMenuPage<SongFilterMenuPage>.Show();
		// For voice, only the pitch-range group is shown. Song-type, backing-track and the
		// privarenLevelFilterRoot groups are hidden.
		bool isVoice = ProfileManager.CurrentInstrument == Instrument.Voice;
		Instance.privarenLevelFilterRoot.SetActive(!isVoice);
		Instance.songTypeFilterRoot.SetActive(!isVoice);
		Instance.backingTrackFilterRoot.SetActive(!isVoice);
		Instance.pitchRangeFilterRoot.SetActive(isVoice);
		Instance.onCloseCallback = onCloseCallback;
		Instance.SetupFilters(filteredList);
	}

	protected override void Close()
	{
		if (onCloseCallback != null)
		{
			// Passes the slider itself rather than its values, so the receiver reads the range;
			// each list holds the active options in the order their buttons were added.
			onCloseCallback(levelFilter, ratingFilters.SelectedLevel, FilterButtonListToOptions(songTypeOptions), FilterButtonListToOptions(backingTrackOptions), FilterButtonListToOptions(pitchRangeOptions));
		}
		base.Close();
	}

	private void AddPitchRangeOption(string label, SongFilterOption option)
	{
		AddOptionToList(pitchRangeOptions, pitchRangeOptionRoot, label, option, PitchRangeOptionClickCallback);
	}

	private void AddSongTypeOption(string label, SongFilterOption option)
	{
		AddOptionToList(songTypeOptions, songTypeOptionRoot, label, option, SongTypeOptionClickCallback);
	}

	private void AddBackingTrackOption(string label, SongFilterOption option)
	{
		// No click callback, so backing-track buttons toggle independently and several may be
		// active together.
		AddOptionToList(backingTrackOptions, backingTrackOptionRoot, label, option, null);
	}

	private void SetupFilters(FilteredSongListView filteredList)
	{
		// Fresh lists are made before ClearOptions, which calls Clear on them, so this works on
		// the first Show too; buttons left from an earlier Show are removed through the option
		// roots.
		songTypeOptions = new List<FilterOptionButton>();
		backingTrackOptions = new List<FilterOptionButton>();
		pitchRangeOptions = new List<FilterOptionButton>();
		ClearOptions();
		AddSongTypeOption("User created", SongFilterOption.UserCreated);
		AddSongTypeOption("In syllabus", SongFilterOption.InSyllabus);
		AddSongTypeOption("In challenge", SongFilterOption.InChallenge);
		// Premium+ is offered only when licensed songs are available, and Video only for plucked
		// string instruments.
		if (SongDataManager.IsLicensedSongFeatureAvailable())
		{
			AddSongTypeOption("Premium+", SongFilterOption.PremiumPlus);
		}
		AddBackingTrackOption("Audio", SongFilterOption.Audio);
		if (InstrumentEx.IsPluckedStringInstrument(ProfileManager.CurrentInstrument))
		{
			AddBackingTrackOption("Video", SongFilterOption.Video);
		}
		if (ProfileManager.CurrentInstrument == Instrument.Voice)
		{
			AddPitchRangeOption("Only songs in my range", SongFilterOption.PitchRangeMatch);
			// Pitch-range choices are restored only for voice, since only then are pitch-range
			// buttons created.
			foreach (SongFilterOption pitchRangeFilterOption in filteredList.PitchRangeFilterOptions)
			{
				SetActiveOptionInList(pitchRangeOptions, pitchRangeFilterOption);
			}
		}
		// An option with no matching button, such as Premium+ while unavailable, matches nothing
		// in SetActiveOptionInList and is skipped.
		foreach (SongFilterOption songTypeFilterOption in filteredList.SongTypeFilterOptions)
		{
			SetActiveOptionInList(songTypeOptions, songTypeFilterOption);
		}
		foreach (SongFilterOption backingTrackFilterOption in filteredList.BackingTrackFilterOptions)
		{
			SetActiveOptionInList(backingTrackOptions, backingTrackFilterOption);
		}
		// The slider and rating control start from the list view's current values.
		levelFilter.LowerValue = filteredList.MinLevel;
		levelFilter.UpperValue = filteredList.MaxLevel;
		ratingFilters.Initialize(filteredList.RatingLevel);
	}

	private void SongTypeOptionClickCallback(SongFilterOption option, bool isActive)
	{
		// Turning a button off changes nothing else; turning one on turns off every other
		// song-type button, which keeps the group single-choice.
		if (!isActive)
		{
			return;
		}
		foreach (FilterOptionButton songTypeOption in songTypeOptions)
		{
			if (songTypeOption.Option != option)
			{
				songTypeOption.IsActive = false;
			}
		}
	}

	private void PitchRangeOptionClickCallback(SongFilterOption option, bool isActive)
	{
		if (!isActive)
		{
			return;
		}
		foreach (FilterOptionButton pitchRangeOption in pitchRangeOptions)
		{
			if (pitchRangeOption.Option != option)
			{
				pitchRangeOption.IsActive = false;
			}
		}
	}

	private void AddOptionToList(List<FilterOptionButton> optionList, Transform parent, string label, SongFilterOption option, Action<SongFilterOption, bool> callback)
	{
		FilterOptionButton filterOptionButton = UnityUtilities.InstantiateAndPrepare(parent, optionPrefab);
		filterOptionButton.Label = label;
		filterOptionButton.Option = option;
		filterOptionButton.Callback = callback;
		optionList.Add(filterOptionButton);
	}

	private void SetActiveOptionInList(List<FilterOptionButton> optionList, SongFilterOption option)
	{
		foreach (FilterOptionButton option2 in optionList)
		{
			// Every button holding the option is activated; a repeated option just sets it again.
			if (option2.Option == option)
			{
				option2.IsActive = true;
			}
		}
	}

	private void ClearOptions()
	{
		int i;
		// Indexing works here because Destroy is deferred to the end of the frame, so childCount
		// stays the same during the loop.
		for (i = 0; i < songTypeOptionRoot.childCount; i++)
		{
			UnityEngine.Object.Destroy(songTypeOptionRoot.GetChild(i).gameObject);
		}
		for (i = 0; i < backingTrackOptionRoot.childCount; i++)
		{
			UnityEngine.Object.Destroy(backingTrackOptionRoot.GetChild(i).gameObject);
		}
		for (i = 0; i < pitchRangeOptionRoot.childCount; i++)
		{
			UnityEngine.Object.Destroy(pitchRangeOptionRoot.GetChild(i).gameObject);
		}
		songTypeOptions.Clear();
		backingTrackOptions.Clear();
		pitchRangeOptions.Clear();
	}

	private List<SongFilterOption> FilterButtonListToOptions(List<FilterOptionButton> buttons)
	{
		List<SongFilterOption> list = new List<SongFilterOption>();
		foreach (FilterOptionButton button in buttons)
		{
			if (button.IsActive)
			{
				list.Add(button.Option);
			}
		}
		return list;
	}

	/// <summary>
	/// Close fills the five values in this order: slider, rating level, then song-type,
	/// backing-track and pitch-range options.
	/// </summary>
	public delegate void CloseCallback<T1, T2, T3, T4, T5>(T1 first, T2 second, T3 third, T4 fourth, T5 fifth);
}
