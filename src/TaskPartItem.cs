/*
 * Shows one part of a task as a numbered label, e.g. index 0 gives "Part 1", and plays the task at
 * this part's ID when started.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskPartItem : PartItem<Task>
{
	public void Initialize (Task task, int partIndex, int? partID, bool isInPlaythroughMode = false , float starAnimationDelay = 0)
	{
		Label.text = "Part " + (partIndex + 1);

		Populate(task, partIndex, partID, isInPlaythroughMode , starAnimationDelay);
	}

	protected override void Play()
	{
		var task = Item;
		var partId = (int?)PartID;
		task.Play(visualTheme: VisualTheme.Normal, partID: partId);
	}
}
