/*
 * Shows a teacher the page for one student, switching between a missions view and an assignments
 * view through a two-button menu bar. Show opens the shared instance, and Initialize sets it up
 * for a profile, builds the instrument selector and asks StudentSyllabusService to refresh the
 * student's data. For its whole lifetime the page listens to OnStudentProfileUpdated. When an
 * update for the same user arrives, it redraws the open view, the header and the instrument
 * buttons. Both views share one ScrollRect and the InfoHeader, which is moved into whichever
 * content is active.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main page for student monitoring from a teacher point of view. Has all their instruments, assignments, missions, and skill tests.
/// </summary>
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
    
    public Student Profile { get; private set; }

    /// <summary>
    /// Shows the menu page for the given profile.
    /// Defaults to showing missions, but if chosenIndex is given as 0 or 1 (0 = Missions, 1 = Assignments),
    /// it will show that page.
    /// </summary>
    /// <param name="profile">The student profile for which this page will be.</param>
    /// <param name="chosenIndex">Which content to show: 0 = syllabus, 1 = assignments</param>
    public static void Show(Student profile, int? chosenIndex = null)
    {
        SimpleMenuPage<StudentSyllabusMenuPage>.Show();
        MenuPage<StudentSyllabusMenuPage>.Instance.Initialize(profile, chosenIndex);
    }

    protected override void Awake() 
    {
        base.Awake();
        // The handler is subscribed in Awake and removed in OnDestroy, so the static event stops
        // calling the page once it is destroyed.
        StudentSyllabusService.OnStudentProfileUpdated += OnStudentProfileUpdated;
    }

    protected override void OnDestroy()
    {
        StudentSyllabusService.OnStudentProfileUpdated -= OnStudentProfileUpdated;
        base.OnDestroy();
    }

    private void Initialize(Student profile, int? chosenIndex)
    {
        // The popup can be re-initialized
        if (this.Profile == profile)
        {
            // Showing the page again for the same profile leaves the current view, menu bar and
            // instrument buttons exactly as they are.
            return;
        }
        this.Profile = profile;

        // set header info
        this.InfoHeader.Initialize(profile);

        // Both button callbacks go through the shared page instance rather than capturing this, so
        // they act on whichever instance is current when clicked.
        var buttonObjects = new[]
        {
            new MenuButtonItem("Missions", typeof(StudentSyllabusMenuPage), () => {
                MenuPage<StudentSyllabusMenuPage>.Instance.ShowSyllabus();
            }, null, false),
            new MenuButtonItem("Assignments", typeof(StudentSyllabusMenuPage), () => {
                MenuPage<StudentSyllabusMenuPage>.Instance.ShowAssignments();
            }, null, false)
        };

        // chosenIndex is used only when in range: 0 preselects Missions and 1 preselects
        // Assignments. Null, negative values or 2 and above fall back to ReplaceButtons without a
        // chosen item.
        if (chosenIndex.HasValue && chosenIndex.Value >= 0 && chosenIndex.Value < buttonObjects.Length)
        {
            this.MenuBar.ReplaceButtons(buttonObjects[chosenIndex.Value], buttonObjects);
        }
        else
        {
            MenuBar.ReplaceButtons(buttonObjects);
        }

        this.InitInstrumentButtons();
        StudentSyllabusService.RefreshStudentData(profile.UserId, false, null);
    }

    private void InitInstrumentButtons()
    {
        this.InstrumentSelector.Init(this.Profile);
    }

    private void SetSyllabusContentActive(bool active)
    {
        this.WeekDiagram.SetActive(active);
        
        this.AssignmentButton.SetActive(!active);
        this.InstrumentSelector.gameObject.SetActive(active);
        this.AssignmentsContent.SetActive(!active);
        this.SyllabusContent.SetActive(active);

        var content = active ? this.SyllabusContent : this.AssignmentsContent;
        this.ScrollRect.content = content.transform as RectTransform;
        // The header is moved into the active content as its first child, so it scrolls together
        // with that list.
        this.InfoHeader.transform.SetParent(content.transform);
        this.InfoHeader.transform.SetAsFirstSibling();

        // The green background is used only while the missions view is shown.
        this.InstrumentBackgroundScript.Green = active;
        this.InstrumentBackgroundScript.UpdateAppearance();
    }

    /// <summary>
    /// Shows the syllabus (missions) content.
    /// </summary>
    public void ShowSyllabus()
    {
        this.SetSyllabusContentActive(true);
        
        // The syllabus view needs Progression, so it is rebuilt only when the profile carries one.
        if (this.Profile != null && this.Profile.Progression != null)
        {
            this.Syllabus.Initialize(this.Profile);
        }
    }

    /// <summary>
    /// Show the assignments content.
    /// </summary>
    public void ShowAssignments()
    {
        this.SetSyllabusContentActive(false);

        foreach (Transform child in this.AssignmentsContent.transform) 
        {
            // SetSyllabusContentActive has just moved the header into AssignmentsContent, so it is
            // skipped here. This is why that call must come before the loop.
            if (child.gameObject != this.InfoHeader.gameObject)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        foreach (var assignment in this.Profile.Assignments)
        {
            AssignmentItem item = InstantiateExtensions.InstantiateAndPrepare<AssignmentItem>(
                this.AssignmentsContent, 
                this.AssignmentItemPrefab,
                false,
                null
            );
            
            item.Initialize(assignment);
        }
    }

    private void OnStudentProfileUpdated(Student profile)
    {
        // Updates for any other student are ignored.
        if (profile.UserId != this.Profile.UserId) return;

        this.Profile = profile;

        // Refresh views if open
        if (this.AssignmentsContent.gameObject.activeInHierarchy)
        {
            this.ShowAssignments();
        }
        if (this.SyllabusContent.gameObject.activeInHierarchy)
        {
            this.ShowSyllabus();
        }

        // Refresh various UI
        this.InfoHeader.Initialize(profile);
        this.InitInstrumentButtons();
    }

    public void OnAddAssignmentPressed()
    {
        AddAssignmentForm.Show(this.Profile);
    }
}
