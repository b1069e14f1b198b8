/*
 * After each navigation change, makes the visible page's task the current mission task and tells
 * the previously current row that it went out of view.
 */
using UnityEngine;
using Zenject;

public class TaskSnappingScrollView : SnappingScrollView<Task, TaskItemView>
{
	private TaskItemView previousTaskItemView;

	protected override void UpdateNavigation()
	{
		base.UpdateNavigation();
        
		// A page index past the end of the view list gives no view, so the current task becomes
		// null.
		var taskItemView = CurrentPage < ItemViews.Count ? ItemViews[CurrentPage] : null;
		MissionManager.CurrentTask = taskItemView == null ? null : taskItemView.Task;

		if(previousTaskItemView != null && previousTaskItemView != taskItemView)
        {
            previousTaskItemView.WentOutOfView();
        }
        previousTaskItemView = taskItemView;
    }
}
