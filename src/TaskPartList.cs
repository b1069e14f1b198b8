/*
 * Lists the parts of a task for scrolling. Initialize reads them once from task.GetParts and must
 * run before the count or stars are read. Each row gets the same task and its own index, and its
 * star count comes from that part's StarCount.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DynamicScrollRect))]
public class TaskPartList : PartList<TaskPartItem, Task>
{
    public Task Task { get; private set; }
    public List<Privaren.Models.TaskPart> Parts { get; private set; }

    protected override int PartCount { get { return Parts.Count; } }

    public void Initialize(Task task, bool setupVisibleContent, int? partID, bool isInPlaythroughMode)
    {
        Task = task;
        Parts = task.GetParts();
        Populate(setupVisibleContent, partID , isInPlaythroughMode);
    }
    
    protected override void PopulatePartItem(TaskPartItem item, int partIndex, int? partID, bool isInPlaythroughMode, float starAnimationDelay)
    {
		item.Initialize(Task, partIndex , partID, isInPlaythroughMode , starAnimationDelay);
    }

    protected override int GetStarCount(int partIndex, bool isInPlaythroughMode)
    {
        return Parts[partIndex].StarCount;
    }
}
