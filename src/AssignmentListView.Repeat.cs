using UniRx;
using UnityEngine;

public class AssignmentListView : PagedListView<AssignmentItem, PedagogicalAssignment>
{
	public Fader NoAssignments;

	private bool loaded = false;

	// If some of the assignment rows are expanded, makes sure that at most one is expanded at all times
	private AssignmentItem expandedItem = null;

	private void Start()
	{
		AssignmentsManager.Instance.AssignmentsUpdatedEvent += AssignmentsManager_AssignmentsUpdatedEvent;

		ShowMore();
	}

	private void OnDestroy()
	{
		if (AssignmentsManager.Instance != null) AssignmentsManager.Instance.AssignmentsUpdatedEvent -= AssignmentsManager_AssignmentsUpdatedEvent;
	}

	private void AssignmentsManager_AssignmentsUpdatedEvent()
	{
		Reload();
	}

	public override void ShowMore()
	{

		// Guards against showing the cached assignments twice; Reload clears it.
		if (loaded) return;

		base.ShowMore();
		// Cached items
		if (AssignmentsManager.Instance.Assignments != null) {
			loaded = true;
			ShowItems(AssignmentsManager.Instance.Assignments, false);
		}
	}

	public override void Reload()
	{
		loaded = false;
		base.Reload();
	}

	protected override void ShowNoResults()
	{
		NoAssignments.Show();
	}

	protected override void HideNoResults()
	{
		NoAssignments.Hide();
	}

	public void SignalExpanded(AssignmentItem item)
	{
		// Collapsing the old row does not call back here, because its setter reports only
		// expansion.
		if (expandedItem != null && expandedItem != item)
		{
			expandedItem.IsExpanded = false;
		}

		expandedItem = item;
	}

	/// <summary>
	/// An unknown id does nothing; only the first matching row is expanded.
	/// </summary>
	public void ExpandById(string assignmentId) {
		// Expand assignment view such that assignmentId is included. 
		foreach (var item in Items) {
			if (item.Assignment.Id == assignmentId) {
				item.IsExpanded = true;
				return;
			}
		}
	}
}
