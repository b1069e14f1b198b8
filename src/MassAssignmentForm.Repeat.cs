/*
 * Lets a teacher give several students the same homework: a song to play a chosen number of times
 * or, in stars mode, a star count on a chosen instrument. Show or ShowStars opens the page and
 * fills it for one mode, and a null songData marks stars mode for every later step. While the page
 * is open, each StudentMgr update event rebuilds the student grid and clears the selection.
 * OnAssignClicked parses the chosen number, sends one request per selected student and closes the
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.Analytics;
using Zenject;

/// <summary>
/// A form for teachers to assign a song or stars to multiple students at once.
/// </summary>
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

	/// <summary>
	/// Kept in step with item clicks and the All and None buttons, emptied by every rebuild, and
	/// read by ValidateInput and OnAssignClicked.
	/// </summary>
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

	/// <summary>
	/// Paired with the removals in Close; the fetch started here lets OnStudentsFetched refill the
	/// grid.
	/// </summary>
	protected override void Open()
	{
		base.Open();
		StudentMgr.OnProfileUpdated += UpdateStudentList;
		StudentMgr.OnStudentsFetched += UpdateStudentList;
		StudentMgr.OnStudentProfileUpdated += UpdateStudentList;
		StudentMgr.FetchStudents(true);
	}

	protected override void Close()
	{
		StudentMgr.OnProfileUpdated -= UpdateStudentList;
		StudentMgr.OnStudentsFetched -= UpdateStudentList;
		StudentMgr.OnStudentProfileUpdated -= UpdateStudentList;
		base.Close();
	}

	/// <summary>
	/// Polled every frame: the submit button shows only while at least one student is selected.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		SubmitButton.gameObject.SetActive(ValidateInput());
	}

	private void Initialize(SongData songData)
	{
		this.songData = songData;
		this.Header.text = string.Format("Assign {0}", songData.Title).ToUpper();
		InstrumentLabel.gameObject.SetActive(false);
		InstrumentSelector.gameObject.SetActive(false);
		UpdateStudentList();

		// The actions are empty because the pick is read later from Selector.SelectedItem. The key
		// is the bare number so OnAssignClicked can parse it, and the label adds the unit: 1 gives
		// "1 time", 3 gives "3 times". Dictionary.Add throws if a number appears twice.
		var songChoices = new Dictionary<string, System.Action>();
		var songNames = new Dictionary<string, string>();
		foreach (int songTime in AddAssignmentForm.SongTimesChoices)
		{
			var name = songTime.ToString();
			songChoices.Add(name, () => { });
			songNames.Add(name, name + " time" + (songTime > 1 ? "s" : string.Empty));
		}
		Selector.PopulateList(songChoices, AddAssignmentForm.SongTimesChoices[0].ToString(), songNames);
	}

	private void InitializeStars()
	{
		this.songData = null;
		this.Header.text = "ASSIGN STARS";
		InstrumentLabel.gameObject.SetActive(true);
		InstrumentSelector.gameObject.SetActive(true);
		foreach (var oldButton in instrumentButtons)
		{
			Destroy(oldButton.gameObject);
		}
		instrumentButtons.Clear();
		foreach (var instrument in StudentMgr.AvailableInstruments)
		{
			var instrumentButton = InstrumentSelector.InstantiateAndPrepare<StudentInstrumentButton>(InstrumentButtonPrefab, false);
			instrumentButton.Instrument = instrument;
			instrumentButton.Callback = SelectInstrument;
			instrumentButton.Selected = false;

			this.instrumentButtons.Add(instrumentButton);
		}
		// Also builds the student list; AvailableInstruments must not be empty or the index
		// throws.
		SelectInstrument(StudentMgr.AvailableInstruments[0]);

		var openEndedChoices = new Dictionary<string, System.Action>();
		var openEndedNames = new Dictionary<string, string>();
		foreach (int cfg in AddAssignmentForm.StarsChoices)
		{
			var name = cfg.ToString();
			openEndedChoices.Add(name, () => { });
			openEndedNames.Add(name, name + " stars");
		}
		Selector.PopulateList(openEndedChoices, AddAssignmentForm.StarsChoices[0].ToString(), openEndedNames);
	}

	private void SelectInstrument(Instrument instrument)
	{
		this.selectedInstrument = instrument;
		foreach (var instrumentButton in instrumentButtons)
		{
			instrumentButton.Selected = (instrumentButton.Instrument == instrument);
		}

		UpdateStudentList();
	}

	private void UpdateStudentList()
	{
		UpdateStudentList(selectedProfile: null);
	}

	private void UpdateStudentList(Student selectedProfile)
	{
		// Remove all the old stud things first
		foreach (Transform child in StudentGrid.transform)
		{
			Destroy(child.gameObject);
		}
		// Every rebuild drops the selection, so a StudentMgr update while the page is open hides
		// the submit button until students are picked again.
		studentItems.Clear();
		this.selectedStudents.Clear();

		// Song mode keeps students who play the song's instrument, and stars mode keeps those who
		// play the selected one.
		var profiles = StudentMgr.StudentProfiles.Values.ToList()
			.Where(profile => profile.Instruments.Contains(songData != null ? songData.Instrument : selectedInstrument));
		foreach (var profile in profiles.OrderBy(profile => profile.Name))
		{
			var studentItem = StudentGrid.InstantiateAndPrepare<StudentGridItem>(StudentItemPrefab, true);
			studentItem.Initialize(profile, this.selectedStudents.Contains(profile));
			studentItem.OnSelectionChanged += OnStudentItemClicked;
			studentItems.Add(studentItem);
		}

		ApplyFilter();

		// scroll back to the beginning
		StudentGridScrollRect.horizontalNormalizedPosition = 0.0f;
	}

	public void ApplyFilter()
	{
		var filter = StudentFilterInput.text;
		var match = false;
		foreach (var studentItem in studentItems)
		{
			// Case-insensitive substring match: "an" shows both "Anna" and "Daniel", and an empty
			// filter shows everyone. Hiding an item leaves its student in selectedStudents.
			bool active = studentItem.Profile.Name.ToLower().Contains(filter.ToLower());
			studentItem.gameObject.SetActive(active);
			if (active)
			{
				match = true;
			}
		}

		// If no student plays the instrument, the filter box and choice row are hidden as well;
		// otherwise only the grid and the message label trade places.
		StudentFilterInput.gameObject.SetActive(studentItems.Count > 0);
		SelectorRow.SetActive(studentItems.Count > 0);
		StudentGridScrollRect.gameObject.SetActive(match);
		NoStudentsLabel.gameObject.SetActive(!match);

		if (studentItems.Count == 0)
		{
			NoStudentsLabel.text = "None of your students play this instrument.";
		}
		else if (!match)
		{
			NoStudentsLabel.text = "No student with the name: " + filter;
		}
	}

	private void OnStudentItemClicked(StudentGridItem item)
	{
		if (item.Selected)
		{
			this.selectedStudents.Add(item.Profile);
		}
		else
		{
			this.selectedStudents.Remove(item.Profile);
		}
	}

	private bool ValidateInput()
	{
		return selectedStudents.Count > 0;
	}

	public void OnAllClicked()
	{
		// GetComponentsInChildren skips inactive objects by default, so All ticks only the
		// students the filter currently shows.
		var items = StudentGrid.GetComponentsInChildren<StudentGridItem>();
		foreach (var item in items)
		{
			item.Selected = true;
			this.selectedStudents.Add(item.Profile);
		}
	}

	public void OnNoneClicked()
	{
		// Like All, this leaves students hidden by the filter as they are.
		var items = StudentGrid.GetComponentsInChildren<StudentGridItem>();
		foreach (var item in items)
		{
			item.Selected = false;
			this.selectedStudents.Remove(item.Profile);
		}
	}

	public void OnAssignClicked()
	{
		// The key is the number string built during initialization, e.g. "3" for three plays or
		// three stars.
		int choice = Int32.Parse(Selector.SelectedItem);

		foreach (var student in selectedStudents)
		{
			if (songData != null)
			{
				StudentMgr.AddAssignmentToStudent(student, songData.SongId,  choice, NotesInput.text);
			}
			else
			{
				StudentMgr.AddOpenEndedToStudent(student, choice, NotesInput.text, selectedInstrument);
			}
		}
		// Closing removes the StudentMgr subscriptions; the popup is told not to hide the page
		// itself.
		Close();

		var options = new string[] { "Close" };
		GenericChoicePopup.Show(string.Empty, "Homework assigned!", options, null, hidePageFirst: false);
	}
}
