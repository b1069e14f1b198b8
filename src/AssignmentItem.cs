/*
 * Shows one assignment as a list row. Initialize fills the icon, title, progress, link button,
 * assigner, notes and one timestamp from the Assignment, then starts the row collapsed. Clicking
 * the row toggles IsExpanded, which shows or hides the details, refreshes the title's ellipsis,
 * and tells the assignments list so that only one row stays open. The go-to and trash buttons pass
 * the stored Assignment to the assignments manager or to the teacher profile manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List row displaying a single assignment.
/// </summary>
public class AssignmentItem 
    : PagedListRow<Assignment>
{
    public Image InstrumentIcon;
    public Text AssignmentText;
    public Slider ProgressSlider;
    public Text ProgressPercent;
    public Button LinkButton;
    public GameObject Expansion;
    public Text AssignerText;
    public Text TimestampText;
    public Text Comment;

    public
    Assignment Assignment
    {
        get;
        private set;
    }

    public
    override
    void
    Initialize(Assignment assignment)
    {
        // store
        Assignment = assignment;

        // show instrument icon
        InstrumentIcon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance
            .GetIcon(assignment.Instrument);

        // Expand if needed to show all, otherwise indicate with ellipses
        UpdateText();

        // Render progress state
        ProgressSlider.value = assignment.Completion;  
        // Completion is read as a 0–1 fraction, so 0.125 gives 12.5, which rounds away from zero
        // to "13%".
        ProgressPercent.text = Math.Round(assignment.Completion * 100, MidpointRounding.AwayFromZero) + "%";

        if (LinkButton != null)
        {
            LinkButton.gameObject.SetActive(assignment.CanLink);
        }

        if (AssignerText != null)
        {
            AssignerText.text = "from " + assignment.AssignedBy;
        }

        // Empty notes hide the comment field. Otherwise only its text is set.
        if (string.IsNullOrEmpty(assignment.Notes))
        {
            this.Comment.gameObject.SetActive(false);
        }
        else
        {
            this.Comment.text = assignment.Notes;
        }

        if (TimestampText != null)
        {
            var format = "MMM d, yyyy";

            // Only one date is shown, chosen in this order: completed, then due, then created. If
            // none is set, the text is blank.
            if (assignment.Completed != null)
            {
                TimestampText.text = "completed " + assignment.Completed.Value.ToString(format);
            }
            else if (assignment.Due != null)
            {
                TimestampText.text = "due " + assignment.Due.Value.ToString(format);
            }
            else if (assignment.Created != null)
            {
                TimestampText.text = "assigned " + assignment.Created.Value.ToString(format);
            }
            else
            {
                TimestampText.text = String.Empty;
            }            
        }

        // initialize as not expanded
        this.IsExpanded = false;
    }


    public
    void 
    OnClick()
    {
        // Toggles through the IsExpanded setter, so the ellipsis and the single-expansion rule are
        // handled there.
        this.IsExpanded = !this.IsExpanded;
    }


    public 
    void 
    OnGoToClicked()
    {
        SingletonBehaviour<AssignmentsManager>
            .Instance
            .NavigateToAssignmentTarget(this.Assignment);
    }

    public
    void 
    OnTrashClicked()
    {
        // The profile comes from the student syllabus page, so that page's instance must exist
        // when this button is pressed.
        var profile = MenuPage<StudentSyllabusMenuPage>.Instance.Profile;

        SingletonBehaviour<TeacherProfileManager>
            .Instance
            .DeleteAssignment(
                profile, 
                this.Assignment.Id
            );
    }

    /// <summary>
    /// Setting this property shows or hides the expanded details of this item.
    /// </summary>
    public 
    bool 
    IsExpanded
    {
        get { return Expansion.activeSelf; }
        // Setting false does not notify the list view. This lets SignalExpanded collapse another
        // row without calling back into itself.
        set
        {
            this.Expansion.SetActive(value);
            UpdateText();

            // ensure only a single item is expanded at any given time
            if (value && AssignmentsMenuPage.Visible.Value)
            {
                MenuPage<AssignmentsMenuPage>.Instance
                    .AssignmentsListView.SignalExpanded(this);
            }
        }
    }


    void 
    UpdateText()
    {
        // The ellipsis means there are hidden details: assigner text or notes. For example, a
        // collapsed row titled "Scales" with notes shows "Scales...".
        var isCollapsed = 
            (
                !this.IsExpanded
                && (
                    this.AssignerText != null 
                    || !String.IsNullOrEmpty(Assignment.Notes)
                )
            )
        ;
        this.AssignmentText.text = this.Assignment.Title
            + (isCollapsed ? "..." : String.Empty)
        ;
    }
}
