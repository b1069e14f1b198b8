/*
 * Fills one row of a paged assignment list from a PedagogicalAssignment and toggles a details
 * section on click. Expanding a row tells the list view on the visible assignments page, which
 * collapses any other expanded row. While collapsed, the title gets a trailing ellipsis if there
 * is hidden detail to reveal.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AssignmentItem : PagedListRow<PedagogicalAssignment>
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

	public PedagogicalAssignment Assignment { get; private set; }

	public override void Initialize(PedagogicalAssignment assignment)
	{
		Assignment = assignment;

		InstrumentIcon.sprite = SingletonBehaviour<InstrumentIconMap>.Instance.GetIcon(assignment.Instrument);
		
		UpdateText();

		ProgressSlider.value = assignment.Completion;
		// Completion is treated as a 0–1 fraction, so 0.125 becomes 12.5, which rounds away from
		// zero to 13 and shows as "13%".
		ProgressPercent.text = Math.Round(assignment.Completion * 100, MidpointRounding.AwayFromZero) + "%";

		if (LinkButton != null)
			LinkButton.gameObject.SetActive(assignment.CanLink);

		if (AssignerText != null)
		{
			AssignerText.text = "from "+assignment.AssignedBy;
		}
		if (String.IsNullOrEmpty (assignment.Notes)) {
			Comment.gameObject.SetActive (false);
			} else {
			var notes = assignment.Notes;
			// Notes longer than 1000 characters are cut to their first 1000.
			if (notes.Length > 1000) {
				notes = notes.Substring (0, 1000);
			}
			Comment.text = notes; 
		}


		if (TimestampText != null) {
			// Only one timestamp is shown, chosen by priority: completed, then due, then created.
			// If none is set, the text is emptied.
			if (assignment.Completed.HasValue) {
				TimestampText.text = "completed "+assignment.Completed.Value.HumanizeUTC ();
			}
			else if (assignment.Due.HasValue) 
			{
				TimestampText.text = "due "+assignment.Due.Value.HumanizeUTC ();
			}
			else if (assignment.Created.HasValue) 
			{
				TimestampText.text = "assigned "+assignment.Created.Value.HumanizeUTC ();
			} else {
				TimestampText.text = string.Empty;
			}
		}
		// Set last, so the row starts collapsed and UpdateText runs again for the collapsed state.
		IsExpanded = false;
	}

	public void OnClick()
	{
		IsExpanded = !IsExpanded;
	}

	public void OnGoToClicked ()
	{
		AssignmentsManager.Instance.GoToAssignment (Assignment);
	}

	public void OnTrashClicked() {
		var currentProfile = MenuPage<StudentSyllabusMenuPage>.Instance.Profile;
		AssignmentsApi.DeleteAssignment (currentProfile, Assignment.Id);
	}

	public bool IsExpanded
	{
		get { return Expansion.activeSelf; }
		set
		{
			Expansion.SetActive(value);
			UpdateText();

			if (value && MenuPage<AssignmentsMenuPage>.Visible.Value) MenuPage<AssignmentsMenuPage>.Instance.AssignmentsListView.SignalExpanded(this);
		}
	}

	private void UpdateText()
	{
		// The ellipsis appears only while collapsed, and only when there is an assigner label or
		// non-empty notes to show.
		bool ellipsis = !IsExpanded && (AssignerText != null || !String.IsNullOrEmpty(Assignment.Notes));
		AssignmentText.text = Assignment.Title + (ellipsis ? "..." : String.Empty);
	}
}
