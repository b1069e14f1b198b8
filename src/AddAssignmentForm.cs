/*
 * Builds one assignment for a student: a star award, a number of song plays, or missions to
 * master. Show opens the page and calls Initialize, which loads the three type handlers into
 * TypeSelector. Picking a type swaps the visible object group, refills SecondSelector and empties
 * the row list. Song search results or a chosen mission category then fill ItemList with rows,
 * which are tracked in currentSongs or currentMissions. Update re-checks the input every frame to
 * show or hide the submit button, and OnSubmitClicked sends the selected items to StudentManager
 * and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AddAssignmentForm : SimpleMenuPage<AddAssignmentForm>
{
    public StudentInfoHeader InfoHeader;
    public StudentInstrumentSelector InstrumentSelector;
    public ScrollList TypeSelector;
    public ScrollList SecondSelector;

    public InputField SongSearchInput;
    public Text SearchResultLabel;

    public GameObject ItemList;
    public InputField NotesInput;
    public Button SubmitButton;

    /// <summary>
    /// Scene objects for each assignment type; only the group of the selected type is active at a
    /// time.
    /// </summary>
    public GameObject[] StarsObjects, SongObjects, MissionObjects;
    public AssignmentFormMissionRow MissionRowPrefab;
    public AssignmentFormSongRow SongRowPrefab;

    private Student profile;
    /// <summary>
    /// The active group, or null when no type has been chosen yet.
    /// </summary>
    private GameObject[] currentObjects;
    private List<AssignmentFormMissionRow> currentMissions;
    private List<AssignmentFormSongRow> currentSongs;

    private const string StarsKey = "Collect stars";
    private const string SongsKey = "Play songs";
    private const string MissionsKey = "Master missions";

    /// <summary>
    /// The first entry is the default selection in the song selector, and OnSubmitClicked reads the
    /// selection back with int.Parse, so every value must stay a plain integer.
    /// </summary>
    public static readonly int[] SongTimesChoices = new[] { 1, 3, 5, 10 };
    public static readonly int[] StarsChoices = new[] { 50, 100, 200, 500 };

    public static void Show(Student profile)
    {
        SimpleMenuPage<AddAssignmentForm>.Show();
        MenuPage<AddAssignmentForm>.Instance.Initialize(profile);
    }

    protected override void Update()
    {
        base.Update();

        // Runs every frame, so the button shows as soon as the input becomes valid and hides again
        // when it stops being valid.
        SubmitButton.gameObject.SetActive(ValidateInput());
    }

    private void Initialize(Student profile)
    {
        // Unity's overloaded null check is true for a destroyed component, so a late call after
        // the page is gone does nothing.
        if (this == null)
        {
            return;
        }

        this.profile = profile;
        InfoHeader.Initialize(profile);
        InstrumentSelector.Init(profile);

        // These keys are also what TypeSelector.SelectedItem returns, and ValidateInput and
        // OnSubmitClicked compare against them.
        var types = new Dictionary<string, Action>()
        {
            {SongsKey, ShowSongs},
            {StarsKey, ShowStars},
            {MissionsKey, ShowMissions},
        };
        TypeSelector.PopulateList(types);
        // The lists must exist before SwitchObjects, because it calls ClearList, which clears both
        // lists.
        currentMissions = new List<AssignmentFormMissionRow>();
        currentSongs = new List<AssignmentFormSongRow>();
        // Null hides the previous type's group and shows none, so a re-initialized form starts
        // with no type open.
        SwitchObjects(null);

        // Removing the handler before adding it keeps one subscription even though Initialize runs
        // again on every profile update.
        StudentManager.OnStudentProfileUpdated -= OnStudentProfileUpdated;
        StudentManager.OnStudentProfileUpdated += OnStudentProfileUpdated;

        // If the profile doesn't have progression loaded, fetch a fresh profile (also forces weeks to be loaded for the songs)
        if (profile.Progression == null)
        {
            // If this fetch raises OnStudentProfileUpdated, the handler runs Initialize again with
            // the loaded progression.
            StudentManager.GetStudentProfile(profile.UserId);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StudentManager.OnStudentProfileUpdated -= OnStudentProfileUpdated;
    }

    private void OnStudentProfileUpdated(Student profile)
    {
        // Updates for other students are ignored, while an update for this student rebuilds the
        // whole form and drops the current selections.
        if (profile.UserId != this.profile.UserId)
        {
            return;
        }

        Initialize(profile);
    }

    private void SwitchObjects(GameObject[] objects)
    {
        if (currentObjects != null)
        {
            foreach (var x in currentObjects)
            {
                x.SetActive(false);
            }
        }

        currentObjects = objects;
        if (currentObjects != null)
        {
            foreach (var x in currentObjects)
            {
                x.SetActive(true);
            }
        }

        // Each type switch discards the rows of the previous type.
        ClearList();
    }

    private void ShowSongs()
    {
        SwitchObjects(SongObjects);
        var dict = new Dictionary<string, Action>();
        var labels = new Dictionary<string, string>();
        foreach (var x in SongTimesChoices)
        {
            var s = x.ToString();
            // The actions do nothing; only the selected key matters, and it is read at submit.
            dict.Add(s, () => { });
            // Only 1 gives the singular label, for example "1 time", while 5 gives "5 times".
            labels.Add(s, s + " time" + (x > 1 ? "s" : string.Empty));
        }

        SecondSelector.PopulateList(dict, SongTimesChoices[0].ToString(), labels);
        SecondSelector.gameObject.SetActive(true);
        SearchResultLabel.gameObject.SetActive(false);
    }

    private void ShowStars()
    {
        SwitchObjects(StarsObjects);
        var dict = new Dictionary<string, Action>();
        foreach (var x in StarsChoices)
        {
            dict.Add(x.ToString(), () => { });
        }

        SecondSelector.PopulateList(dict);
        SecondSelector.gameObject.SetActive(true);
        SearchResultLabel.gameObject.SetActive(false);
    }

    private void ShowMissions()
    {
        SwitchObjects(MissionObjects);
        // Without progression data there are no categories, so the empty-state message below is
        // shown.
        var categories = profile.Progression == null
            ? Enumerable.Empty<string>()
            : profile.Progression.HomeworkMissions.Select(x => x.Category).Distinct();

        var dict = new Dictionary<string, Action>();
        foreach (var x in categories)
        {
            var label = StringFormatter.GetInstrumentCategoryName(x, profile.CurrentInstrument);
            // Each lambda captures its own loop category, so every entry opens its own missions.
            dict.Add(label, () => SwitchMissionCategory(x));
        }
        SecondSelector.PopulateList(dict);
        var show = dict.Count > 0;
        SecondSelector.gameObject.SetActive(show);
        SearchResultLabel.gameObject.SetActive(!show);
        if (!show)
        {
            SearchResultLabel.text = "No missions are available for this student";
        }
    }

    private void ClearList()
    {
        //Remove old rows, if any
        foreach (Transform child in ItemList.transform)
        {
            // Destroy only takes effect at the end of the frame, so the lists are cleared at once
            // and validation ignores those rows.
            Destroy(child.gameObject);
        }
        currentMissions.Clear();
        currentSongs.Clear();

        ItemList.gameObject.SetActive(false);
    }

    private void SwitchMissionCategory(string cat)
    {
        ClearList();
        if (profile.Progression == null)
        {
            return;
        }

        var progressions = profile.Progression.HomeworkMissions.Where(x => x.Category == cat);
        foreach (var x in progressions)
        {
            var row = ItemList.InstantiateAndPrepare<AssignmentFormMissionRow>(MissionRowPrefab);
            row.Initialize(x);

            currentMissions.Add(row);
        }
        // Stays hidden when the category has no missions.
        ItemList.gameObject.SetActive(currentMissions.Count > 0);
    }

    private bool ValidateInput()
    {
        switch (TypeSelector.SelectedItem)
        {
            case StarsKey:
                // Stars need only an amount, while missions and songs need at least one ticked
                // row.
                return !string.IsNullOrEmpty(SecondSelector.SelectedItem);
            case MissionsKey:
                return currentMissions.Any(x => x.Selected);
            case SongsKey:
                return currentSongs.Any(x => x.Selected);
            default:
                return false;
        }
    }

    public void OnSubmitClicked()
    {
        // The click handler checks again instead of relying on the button's visibility.
        if (!ValidateInput())
        {
            Debug.LogError("Invalid input in AddAssignmentForm");
            return;
        }

        var notes = NotesInput.text;

        if (TypeSelector.SelectedItem == StarsKey)
        {
            // The selection is a StarsChoices string, for example "100" becomes 100.
            StudentManager.AwardStars(profile, int.Parse(SecondSelector.SelectedItem), notes, profile.CurrentInstrument);
        }
        else if (TypeSelector.SelectedItem == MissionsKey)
        {
            var missions = currentMissions.Where(x => x.Selected).Select(x => x.Mission);
            foreach (var x in missions)
            {
                // One call per selected mission, and each one gets the same notes.
                StudentManager.AssignMasterMission(profile, x, notes);
            }
        }
        else if (TypeSelector.SelectedItem == SongsKey)
        {
            // For example, "5" applies five plays to every selected song.
            var times = int.Parse(SecondSelector.SelectedItem);
            var songs = currentSongs.Where(x => x.Selected).Select(x => x.Song);
            foreach (var x in songs)
            {
                StudentManager.AssignSong(profile, x.SongId, times, notes);
            }
        }

        Close();
    }

    public void OnSongSearchInputUpdated()
    {
        var s = SongSearchInput.text;
        // An empty query clears the results and hides the label without searching.
        if (s.Length == 0)
        {
            ClearList();
            SearchResultLabel.gameObject.SetActive(false);
            return;
        }

        // Results arrive through OnSongSearchFinished.
        StudentManager.SearchSongsForStudent(profile, s, OnSongSearchFinished);
    }

    private void OnSongSearchFinished(List<Song> songs)
    {
        // New results replace the previous rows.
        ClearList();

        foreach (var x in songs)
        {
            var row = ItemList.InstantiateAndPrepare<AssignmentFormSongRow>(SongRowPrefab);
            row.Initialize(x);
            currentSongs.Add(row);
        }
        var show = currentSongs.Count > 0;
        ItemList.gameObject.SetActive(show);
        SearchResultLabel.gameObject.SetActive(!show);
        if (!show)
        {
            // Quotes the input as it is now, which may differ from the query that was searched.
            SearchResultLabel.text = "Didn't find anything for '" + SongSearchInput.text + "'";
        }
    }
}
