/*
 * Teacher form that assigns a song with a repeat count, or a number of stars for an instrument, to
 * several students at once. Show(songData) sets up song mode and ShowStars sets up stars mode. A
 * null songData is what marks stars mode in UpdateStudentList and OnAssignClicked. While the page
 * is open it listens to three TeacherProfileManager events and rebuilds the student grid on each
 * one. The grid lists students who play the song's instrument or the selected one, sorted by name
 * and narrowed by a name filter. Checked items are collected in selectedStudents, Update shows the
 * submit button only while that set is non-empty, and Assign creates one assignment per selected
 * student.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class MassAssignmentForm : SimpleMenuPage<MassAssignmentForm>
{
    public Text Header;
    public Text InstrumentLabel;
    public GameObject InstrumentSelector;
    public InputField StudentFilterInput;
    public GameObject SelectorRow;
    public GameObject StudentGrid;
    public ScrollRect StudentGridScrollRect;
    public Text NoStudentsLabel;
    public ScrollList Selector;
    public InputField NotesInput;
    public GameObject SubmitButton;

    public StudentGridItem StudentItemPrefab;
    public StudentInstrumentButton InstrumentButtonPrefab;
    
    private SongData songData;
    private Instrument selectedInstrument;
    
    private HashSet<Student> selectedStudents = new HashSet<Student>();
    private List<StudentGridItem> studentItems = new List<StudentGridItem>();
    private List<StudentInstrumentButton> instrumentButtons = new List<StudentInstrumentButton>();
    
    public static void Show(SongData songData)
    {
        Show();
        Instance.Initialize(songData);
    }
    
    public static void ShowStars()
    {
        Show();
        Instance.InitializeStars();
    }
    
    protected override void Open()
    {
        base.Open();
        // These three subscriptions are removed in Close, so Open and Close must stay paired.
        // Otherwise a closed page would keep rebuilding its grid.
        TeacherProfileManager.Instance.OnProfileUpdated += UpdateStudentList;
        TeacherProfileManager.Instance.OnStudentsFetched += UpdateStudentList;
        TeacherProfileManager.Instance.OnStudentProfileUpdated += UpdateStudentList;
        // The fetched students arrive through OnStudentsFetched, which rebuilds the grid.
        TeacherProfileManager.Instance.GetStudents(true);
    }
    
    protected override void Close()
    {
        TeacherProfileManager.Instance.OnProfileUpdated -= UpdateStudentList;
        TeacherProfileManager.Instance.OnStudentsFetched -= UpdateStudentList;
        TeacherProfileManager.Instance.OnStudentProfileUpdated -= UpdateStudentList;
        base.Close();
    }
    
    protected override void Update()
    {
        base.Update();
        // Checked every frame, so the button follows the selection without any explicit event.
        SubmitButton.gameObject.SetActive(ValidateInput());
    }
    
    private void Initialize(SongData songData)
    {
        this.songData = songData;
        // For example, a song titled "Scales" gives the header "ASSIGN SCALES".
        Header.text = ("Assign " + songData.Title).ToUpper();
        InstrumentLabel.gameObject.SetActive(false);
        InstrumentSelector.gameObject.SetActive(false);
        
        UpdateStudentList();
        
        Dictionary<string, Action> itemSelectActions = new Dictionary<string, Action>();
        Dictionary<string, string> labels = new Dictionary<string, string>();
        
        foreach (int times in AddAssignmentForm.SongTimesChoices)
        {
            string key = times.ToString();
            // The actions do nothing. The chosen key is read later from Selector.SelectedItem, and
            // because the keys are the counts as text, int.Parse in OnAssignClicked can read them
            // back.
            itemSelectActions.Add(key, () => {});
            // 1 gives "1 time" and 3 gives "3 times".
            labels.Add(key, key + " time" + (times > 1 ? "s" : string.Empty));
        }
        
        // The first choice is preselected, which requires SongTimesChoices to be non-empty.
        Selector.PopulateList(itemSelectActions, AddAssignmentForm.SongTimesChoices[0].ToString(), labels);
    }
    
    private void InitializeStars()
    {
        // Clearing songData switches UpdateStudentList and OnAssignClicked into stars mode.
        songData = null;
        Header.text = "ASSIGN STARS";
        InstrumentLabel.gameObject.SetActive(true);
        InstrumentSelector.gameObject.SetActive(true);
        
        // Buttons from an earlier ShowStars are destroyed so that repeated calls do not add
        // duplicate rows.
        foreach (StudentInstrumentButton oldButton in instrumentButtons)
        {
            Destroy(oldButton.gameObject);
        }
        instrumentButtons.Clear();
        
        foreach (Instrument instrument in TeacherProfileManager.AvailableInstruments)
        {
            StudentInstrumentButton button = InstrumentSelector.InstantiateAndPrepare(InstrumentButtonPrefab);
            button.Instrument = instrument;
            button.Callback = SelectInstrument;
            button.Selected = false;
            instrumentButtons.Add(button);
        }
        // Selecting the first instrument also builds the student grid. It requires at least one
        // available instrument.
        SelectInstrument(TeacherProfileManager.AvailableInstruments[0]);
        
        Dictionary<string, Action> itemSelectActions = new Dictionary<string, Action>();
        Dictionary<string, string> labels = new Dictionary<string, string>();
        
        foreach (int times in AddAssignmentForm.StarsChoices)
        {
            string key = times.ToString();
            itemSelectActions.Add(key, () => {});
            labels.Add(key, key + " stars");
        }
        
        Selector.PopulateList(itemSelectActions, AddAssignmentForm.StarsChoices[0].ToString(), labels);
    }
    
    private void SelectInstrument(Instrument instrument)
    {
        selectedInstrument = instrument;
        foreach (StudentInstrumentButton button in instrumentButtons)
        {
            // Only the button for the chosen instrument stays highlighted.
            button.Selected = button.Instrument == instrument;
        }
        UpdateStudentList();
    }
    
    private void UpdateStudentList()
    {
        // Direct calls use this overload. The event subscriptions bind to whichever overload fits
        // their delegate type, and the Student argument is not used.
        UpdateStudentList(null);
    }
    
    private void UpdateStudentList(Student updatedProfile)
    {
        foreach (Transform child in StudentGrid.transform)
        {
            // Unity defers Destroy until the end of the frame, so the old items are gone only
            // after the new ones are added.
            Destroy(child.gameObject);
        }
        
        studentItems.Clear();
        // Every rebuild, including one caused by any profile update, drops the current selection.
        // That is why each new item below starts unselected.
        selectedStudents.Clear();
        
        if (TeacherProfileManager.Instance.StudentProfiles == null)
        {
            return;
        }
        
        var profiles = TeacherProfileManager.Instance.StudentProfiles.Values;
        
        // Song mode filters by the song's instrument and stars mode by the instrument picked on
        // the buttons.
        Instrument instrument = songData != null ? songData.Instrument : selectedInstrument;
        var students = profiles.Where(profile => profile.Instruments.Contains(instrument)).ToList();
        
        foreach (Student profile in students.OrderBy(student => student.Name))
        {
            StudentGridItem gridItem = StudentGrid.InstantiateAndPrepare(StudentItemPrefab, true);
            gridItem.Initialize(profile, selectedStudents.Contains(profile));
            gridItem.OnSelectionChanged += OnStudentItemClicked;
            studentItems.Add(gridItem);
        }
        
        ApplyFilter();
        // Scrolls the grid back to its left edge.
        StudentGridScrollRect.horizontalNormalizedPosition = 0;
    }
    
    public void ApplyFilter()
    {
        string filter = StudentFilterInput.text;
        bool hasResults = false;
        
        foreach (StudentGridItem item in studentItems)
        {
            // The match is a case-insensitive substring, so an empty filter shows every student.
            bool show = item.Profile.Name.ToLower().Contains(filter.ToLower());
            item.gameObject.SetActive(show);
            if (show)
            {
                hasResults = true;
            }
        }
        
        // When no student plays the instrument, the filter box and the count selector are hidden
        // as well as the grid.
        StudentFilterInput.gameObject.SetActive(studentItems.Count > 0);
        SelectorRow.SetActive(studentItems.Count > 0);
        StudentGridScrollRect.gameObject.SetActive(hasResults);
        
        NoStudentsLabel.gameObject.SetActive(!hasResults);
        
        // If no student plays the instrument, the empty-list message wins. Otherwise a filter such
        // as "zz" that matches nobody names the filter text.
        if (studentItems.Count == 0)
        {
            NoStudentsLabel.text = "None of your students play this instrument.";
        }
        else if (!hasResults)
        {
            NoStudentsLabel.text = "No student with the name: " + filter;
        }
    }
    
    private void OnStudentItemClicked(StudentGridItem studentGridItem)
    {
        if (studentGridItem.Selected)
        {
            selectedStudents.Add(studentGridItem.Profile);
        }
        else
        {
            selectedStudents.Remove(studentGridItem.Profile);
        }
    }
    
    private bool ValidateInput()
    {
        return selectedStudents.Count > 0;
    }
    
    public void OnAllClicked()
    {
        // By default GetComponentsInChildren skips inactive objects, so All and None affect only
        // the students visible under the current filter.
        StudentGridItem[] items = StudentGrid.GetComponentsInChildren<StudentGridItem>();
        foreach (StudentGridItem item in items)
        {
            item.Selected = true;
            selectedStudents.Add(item.Profile);
        }
    }
    
    public void OnNoneClicked()
    {
        StudentGridItem[] items = StudentGrid.GetComponentsInChildren<StudentGridItem>();
        foreach (StudentGridItem item in items)
        {
            item.Selected = false;
            selectedStudents.Remove(item.Profile);
        }
    }
    
    public void OnAssignClicked()
    {
        // SelectedItem is one of the numeric keys added during setup, so it parses. In stars mode
        // it is the star count.
        int times = int.Parse(Selector.SelectedItem);
        foreach (Student profile in selectedStudents)
        {
            if (songData != null)
            {
                TeacherProfileManager.Instance.AddSongAssignment(profile, songData.SongId, times, NotesInput.text);
            }
            else
            {
                TeacherProfileManager.Instance.AddStarsAssignment(profile, times, NotesInput.text, selectedInstrument);
            }
        }
        
        Close();
        GenericChoicePopup.Show(string.Empty, "Homework assigned!", new string[] { "Close" }, null, false);
    }
}
