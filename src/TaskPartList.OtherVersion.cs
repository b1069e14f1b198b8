/*
 * Builds a scrolling list of TaskPartItem rows for the parts of one task. Initialize stores the
 * task and its parts before starting the base Populate, because PartCount, PopulatePartItem and
 * GetStarCount all read them while rows are built.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(DynamicScrollRect))]
public class TaskPartList : PartList<TaskPartItem, Privaren.Models.Task>
{
    public Privaren.Models.Task Task { get; private set; }

    public List<Privaren.Models.TaskPart> Parts { get; private set; }

    protected override int PartCount => Parts.Count;

    public void Initialize(Privaren.Models.Task task, bool isAnythingGloballyLocked, int? currentPartIndex, bool animate, bool startSelected)
    {
        Task = task;
        Parts = task.GetParts();
        // The new Populate subscription is kept in populateDisposable. Task and Parts are set
        // above first because Populate reads them.
        Disposable.SafeAssign(ref populateDisposable, () => Populate(isAnythingGloballyLocked, currentPartIndex, animate, startSelected, false, null).Subscribe());
    }

    /// <summary>
    /// clickCallback is ignored here. Every row gets the same Task and differs only by partIndex.
    /// </summary>
    protected override void PopulatePartItem(TaskPartItem uiItem, int partIndex, int? currentPartIndex, bool startSelected, float itemPosition, Action<int> clickCallback = null)
    {
        uiItem.Initialize(Task, partIndex, currentPartIndex, startSelected, itemPosition);
    }

    /// <summary>
    /// The global lock flag does not change the result. An index outside Parts throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    protected override int GetStarCount(int partIndex, bool isAnythingGloballyLocked)
    {
        return Parts[partIndex].StarCount;
    }
}
