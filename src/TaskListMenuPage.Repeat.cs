/*
 * Base for menu pages that show tasks as slides: Populate empties the snapping scroll view, then
 * refills it from the given tasks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class TaskListMenuPage<T> : SimpleMenuPage<T>
    where T : TaskListMenuPage<T>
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
