/*
 * Shows one student's page with two tabs, Missions and Assignments, which the bottom menu bar
 * switches between. Show opens the singleton page, and Initialize sets up the tabs, header and
 * instrument selector, then asks TeacherProfileManager for a fresh profile. When
 * OnStudentProfileUpdated receives that student's profile, it replaces Profile and redraws
 * whichever tab is visible. Both tabs share one scroll view and one header object, which is moved
 * between the two content roots.
 */
using UnityEngine;
using UnityEngine.UI;

public class StudentSyllabusMenuPage : SimpleMenuPage<StudentSyllabusMenuPage>
{
	public MenuButtonManager MenuBar;
	public StudentInfoHeader InfoHeader;
	public GameObject AssignmentButton;
	public GameObject WeekDiagram;
	public StudentInstrumentButton InstrumentButtonPrefab;
	public StudentInstrumentSelector InstrumentSelector;
	public ScrollRect ScrollRect;
	public GameObject SyllabusContent;
	public GameObject AssignmentsContent;
	public AssignmentItem AssignmentItemPrefab;
	public InstrumentBackground InstrumentBackgroundScript;
	public StudentSyllabusView Syllabus;

	public Student Profile
	{
		get;
		private set;
	}

	public static void Show(Student profile)
	{
		Show();
		Instance.Initialize(profile);
	}
	
	void Initialize(Student profile)
	{
		// Reopening the page with the same Student keeps its current state and skips the profile
		// request.
		if (Profile == profile)
			return;
		
		var buttons = new MenuButtonAction[] {
			new BottomMenuPageButtonAction("Missions", typeof(StudentSyllabusMenuPage), () => Instance.ShowSyllabus(), null),
			new BottomMenuPageButtonAction("Assignments", typeof(StudentSyllabusMenuPage), () => Instance.ShowAssignments(), null),
		};
		
		MenuBar.ReplaceButtons(buttons);
		
		Profile = profile;
		InfoHeader.Initialize(profile);
		InitInstrumentButtons();
		
		// Removing before adding keeps a single subscription, even though Initialize runs again
		// for each new student.
		TeacherProfileManager.Instance.OnStudentProfileUpdated -= OnStudentProfileUpdated;
		TeacherProfileManager.Instance.OnStudentProfileUpdated += OnStudentProfileUpdated;
		TeacherProfileManager.Instance.GetStudentProfile(profile.UserId);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// The manager may already be gone at teardown, so it is checked before unsubscribing.
		if (TeacherProfileManager.Instance != null)
		{
			TeacherProfileManager.Instance.OnStudentProfileUpdated -= OnStudentProfileUpdated;
		}
	}
	
	void InitInstrumentButtons()
	{
		InstrumentSelector.Init(Profile);
	}

	void SetSyllabusContentActive(bool active)
	{
		WeekDiagram.SetActive(active);
		AssignmentButton.SetActive(!active);
		InstrumentSelector.gameObject.SetActive(active);
		AssignmentsContent.SetActive(!active);
		SyllabusContent.SetActive(active);

		var activeContent = active ? SyllabusContent : AssignmentsContent;
		// The scroll view is pointed at whichever content root is now visible.
		ScrollRect.content = activeContent.transform as RectTransform;
		
		// The header is moved into the visible root and placed first, so it scrolls above that
		// tab's items.
		InfoHeader.transform.SetParent(activeContent.transform);
		InfoHeader.transform.SetAsFirstSibling();
		
		InstrumentBackgroundScript.Green = active;
		InstrumentBackgroundScript.UpdateAppearance();
	}

	public void ShowSyllabus()
	{
		SetSyllabusContentActive(true);

		// The mission tree is drawn only once the profile carries progression data.
		if (Profile != null && Profile.Progression != null)
		{
			Syllabus.Initialize(Profile);
		}
	}
	
	public void ShowAssignments()
	{
		SetSyllabusContentActive(false);
		
		foreach (Transform child in AssignmentsContent.transform)
		{
			// The header may be parented here, so it is skipped while old assignment rows are
			// cleared.
			if (child.gameObject != InfoHeader.gameObject)
			{
				Destroy(child.gameObject);
			}
		}
		
		foreach (var assignment in Profile.Assignments)
		{
			var item = AssignmentsContent.InstantiateAndPrepare(AssignmentItemPrefab);
			item.Initialize(assignment);
		}
	}
	
	void OnStudentProfileUpdated(Student profile)
	{
		// Updates for other students are ignored.
		if (profile.UserId != Profile.UserId)
			return;
			
		Profile = profile;
		// Only the visible tab is rebuilt; activeInHierarchy is also false while the page itself
		// is hidden, so nothing is redrawn then.
		if (AssignmentsContent.gameObject.activeInHierarchy)
		{
			ShowAssignments();
		}
		
		if (SyllabusContent.gameObject.activeInHierarchy)
		{
			ShowSyllabus();
		}
		
		InfoHeader.Initialize(profile);
		InitInstrumentButtons();
	}
	
	public void OnAddAssignmentPressed()
	{
		AddAssignmentForm.Show(Profile);
	}
}
