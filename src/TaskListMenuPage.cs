/*
 * Menu page base whose Populate clears the snapping scroll view and refills it with the given
 * tasks.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public abstract class TaskListMenuPage<T> : SimpleMenuPage<T> where T : TaskListMenuPage<T>
{
	public GenericProgressIndicator progressIndicator;

	public TaskSnappingScrollView slides;

	public Text heading;

	protected void Populate(IEnumerable<Task> tasks)
	{
		slides.Clear();
		slides.AddRange(tasks);
	}
}
