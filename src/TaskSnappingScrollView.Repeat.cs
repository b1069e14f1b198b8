/*
 * Keeps CurrentState.CurrentTask in step with the page that a snapping list of task rows is on,
 * and tells the row that was left behind that it went out of view.
 */
using UnityEngine;

public class TaskSnappingScrollView : SnappingScrollView<EGKTaBB, TaskItemView> {

	private TaskItemView previousTaskItemView;

	protected override void UpdateNavigation() {
		base.UpdateNavigation();


		// A page index past the last row view leaves no current row, which clears the current
		// task.
		var currentTaskItemView = CurrentPage < ItemViews.Count ? ItemViews[CurrentPage] : null;

		CurrentState.CurrentTask = currentTaskItemView == null ? null : currentTaskItemView.Task;
		// For example, paging from 0 to 1 calls WentOutOfView once on row 0, while updating again
		// on the same page calls nothing.
		if(previousTaskItemView != null && previousTaskItemView != currentTaskItemView) {
			previousTaskItemView.WentOutOfView();
		}

		previousTaskItemView = currentTaskItemView;
	}
}
