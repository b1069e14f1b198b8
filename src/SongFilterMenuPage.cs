/*
 * Filter page for a song list with a level range, a star rating, one song type and any number of
 * backing track types. Show copies the list's current filters into the controls and stores a
 * callback, and Close hands the final values back through it. Song type buttons are kept mutually
 * exclusive by SongTypeOptionClickCallback. Backing track buttons have no callback and toggle on
 * their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Type = SongFilterOption;

public class SongFilterMenuPage : SimpleMenuPage<SongFilterMenuPage>
{
    [SerializeField]
    MinMaxSlider levelFilter;

    [SerializeField]
    RatingFilters ratingFilters;

    [SerializeField]
    Transform songTypeOptionRoot;

    [SerializeField]
    Transform backingTrackOptionRoot;

    [SerializeField]
    FilterOptionButton optionPrefab;

    List<FilterOptionButton> songTypeOptions;
    List<FilterOptionButton> backingTrackOptions;

    /// <summary>
    /// Set by Show and invoked from Close with the slider, the selected star level, and the active
    /// song type and backing track options.
    /// </summary>
    Action<MinMaxSlider, int?, List<Type>, List<Type>> onCloseCallback;

    /// <summary>A close callback of five values (Action takes at most four here).</summary>
    public delegate void CloseCallback<T1, T2, T3, T4, T5>(T1 first, T2 second, T3 third, T4 fourth, T5 fifth);

    /// <summary>
    /// For lists that also filter by pitch range: this page offers no pitch range choices, so the
    /// list's pitch range options are handed back as they were.
    /// </summary>
    public static void Show(FilteredSongListView filteredSongList, CloseCallback<MinMaxSlider, int?, List<Type>, List<Type>, List<Type>> onCloseCallback)
    {
        // The pitch range options are copied when the page opens and passed unchanged to the
        // five-value callback on close.
        var pitchRangeOptions = new List<Type>(filteredSongList.PitchRangeFilterOptions);
        Show(filteredSongList, (levelFilter, ratingLevel, songTypes, backingTracks) =>
            onCloseCallback(levelFilter, ratingLevel, songTypes, backingTracks, pitchRangeOptions));
    }

    public static void Show(FilteredSongListView filteredSongList, Action<MinMaxSlider, int?, List<Type>, List<Type>> onCloseCallback)
    {
        Show();

        // Each Show replaces any earlier callback before the buttons are rebuilt.
        Instance.onCloseCallback = onCloseCallback;
        Instance.SetupFilters(filteredSongList);
    }

    protected override void Close()
    {
        if (onCloseCallback != null)
        {
            // The star level is passed as 0 when no rating is chosen, never as null.
            onCloseCallback(levelFilter, ratingFilters.SelectedLevel, FilterButtonListToOptions(songTypeOptions), FilterButtonListToOptions(backingTrackOptions));
        }

        base.Close();
    }

    private void AddSongTypeOption(string label, Type option)
    {
        AddOptionToList(songTypeOptions, songTypeOptionRoot, label, option, SongTypeOptionClickCallback);
    }

    private void AddBackingTrackOption(string label, Type option)
    {
        AddOptionToList(backingTrackOptions, backingTrackOptionRoot, label, option, null);
    }

    private void SetupFilters(FilteredSongListView filteredSongList)
    {
        // Fresh lists for the buttons built below; ClearOptions then removes any buttons left over
        // from an earlier opening.
        songTypeOptions = new List<FilterOptionButton>();
        backingTrackOptions = new List<FilterOptionButton>();

        ClearOptions();

        AddSongTypeOption("User created", Type.UserCreated);
        AddSongTypeOption("In syllabus", Type.InSyllabus);
        AddSongTypeOption("In challenge", Type.InChallenge);

        AddBackingTrackOption("Audio", Type.Audio);
        AddBackingTrackOption("Video", Type.Video);

        // Options are switched on by setting IsActive directly, which fires no callback, so song
        // type exclusivity is not applied to these preset values.
        foreach (var option in filteredSongList.SongTypeFilterOptions)
        {
            SetActiveOptionInList(songTypeOptions, option);
        }

        foreach (var option in filteredSongList.BackingTrackFilterOptions)
        {
            SetActiveOptionInList(backingTrackOptions, option);
        }

        levelFilter.MinValue = filteredSongList.MinLevel;
        levelFilter.MaxValue = filteredSongList.MaxLevel;
        ratingFilters.Initialize(filteredSongList.RatingLevel);
    }

    /// <summary>
    /// Turning a song type on turns every other song type off, and turning one off leaves the rest
    /// unchanged. Setting IsActive on the others does not call back into this method.
    /// </summary>
    private void SongTypeOptionClickCallback(Type option, bool isActive)
    {
        if (isActive)
        {
            foreach (FilterOptionButton button in songTypeOptions)
            {
                if (button.Option != option)
                {
                    button.IsActive = false;
                }
            }
        }
    }

    private void AddOptionToList(List<FilterOptionButton> list, Transform root, string label, Type option, Action<Type, bool> callback)
    {
        var filterOptionButton = InstantiateExtensions.InstantiateAndPrepare(root, optionPrefab);

        filterOptionButton.Label = label;
        filterOptionButton.Option = option;
        filterOptionButton.Callback = callback;

        list.Add(filterOptionButton);
    }

    private void SetActiveOptionInList(List<FilterOptionButton> list, Type option)
    {
        foreach (FilterOptionButton button in list)
        {
            if (button.Option == option)
            {
                button.IsActive = true;
            }
        }
    }

    private void ClearOptions()
    {
        for (int i = 0; i < songTypeOptionRoot.childCount; i++)
        {
            // Unity's Destroy takes effect after the current frame, so childCount stays fixed and
            // the index loop reaches every child.
            Destroy(songTypeOptionRoot.GetChild(i).gameObject);
        }
        for (int i = 0; i < backingTrackOptionRoot.childCount; i++)
        {
            Destroy(backingTrackOptionRoot.GetChild(i).gameObject);
        }

        songTypeOptions.Clear();
        backingTrackOptions.Clear();
    }

    /// <summary>
    /// Collects the Option of each active button in button order; an empty list means none is
    /// active.
    /// </summary>
    List<Type> FilterButtonListToOptions(List<FilterOptionButton> list)
    {
        var filterOptions = new List<Type>();

        foreach (var button in list)
        {
            if (button.IsActive)
            {
                filterOptions.Add(button.Option);
            }
        }

        return filterOptions;
    }
}
