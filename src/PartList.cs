/*
 * Builds a scrolling list of PartItem rows: one row for a single given part, or one row per part
 * of the whole song. Subclasses supply the part count, the star count for each part and how a row
 * is filled. Rows are kept between Populate calls, and rows are only added or destroyed to match
 * the count needed. Annotate works on the rows that exist, so it has an item to point at only
 * after Populate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(DynamicScrollRect))]
public abstract class PartList<TView, TModel> : MonoBehaviour where TView : PartItem<TModel>
{
    public const float TimeBetweenPartAnimations = 0.6f;
    public const float TimeBeforeAnimations = 0.7f;

    public TView PartItemPrefab;

    private DynamicScrollRect scrollRect;
    private List<TView> partItems = new List<TView>();
    private UIAnnotation annotation;

    public bool Locked { get; private set; }
    public int? Part { get; private set; }
    public bool EndScreen { get; private set; }
    /// <summary>The stars a part needs for the parts after it to stay open (1 unless Populate is told otherwise).</summary>
    public int MinRequiredStarCount { get; private set; }

    protected abstract int PartCount { get; }

    protected void Populate(bool locked, int? part, bool endScreen, int minRequiredStarCount = 1)
    {
        scrollRect = GetComponent<DynamicScrollRect>();
        Locked = locked;
        Part = part;
        EndScreen = endScreen;
        MinRequiredStarCount = minRequiredStarCount;

        scrollRect.Initialize();
        if (Part != null)
            PopulateOnePart();
        else
            PopulateAllParts();
        // Every row but the last shows its separator line. With 3 rows, rows 0 and 1 show it and
        // row 2 does not.
        for (int i = 0; i < partItems.Count; i++)
            partItems[i].Line.gameObject.SetActive(i < partItems.Count - 1);
        scrollRect.Arrange();
    }

    private void PopulateAllParts()
    {
        CreatePartItems(PartCount);

        // The value passed along the loop is the lock state of the next part. Once a part is
        // locked, or has fewer stars than MinRequiredStarCount, every later part is locked.
        // Example with the default minimum of 1 and star counts 3, 0, 2: part 0 shows 3 stars,
        // part 1 shows 0 stars, and part 2 is locked.
        var unlocked = Locked;
        for (int i = 0; i < PartCount; i++)
            unlocked = PopulatePartItem(partItems[i], i, unlocked, EndScreen);
    }

    private void PopulateOnePart()
    {
        CreatePartItems(1);
        // A single part is not chained to the parts before it. It is locked only when the whole
        // list is locked.
        PopulatePartItem(partItems[0], Part.Value, Locked, EndScreen);
    }

    private void CreatePartItems(int count)
    {
        // When the count already matches, the existing rows are reused unchanged.
        if (partItems.Count == count)
            return;
        while (partItems.Count > count)
        {
            int i = partItems.Count - 1;
            Destroy(partItems[i].gameObject);
            partItems.RemoveAt(i);
        }
        for (int i = partItems.Count; i < count; i++)
            partItems.Add(InstantiateExtensions.InstantiateAndPrepare<TView>(scrollRect.Content, PartItemPrefab));
    }

    private bool PopulatePartItem(TView item, int partIndex, bool locked, bool endScreen)
    {
        // A locked part skips GetStarCount and gets null stars.
        int? stars = locked ? null : (int?)GetStarCount(partIndex, endScreen);

        // The delay starts at 0.7 s and grows 0.6 s per part index, so part 2 starts at 0.7 +
        // 2*0.6 = 1.9 s. The single-part path passes the real index, so part 3 shown alone also
        // waits 2.5 s.
        PopulatePartItem(item, partIndex, stars, endScreen, TimeBeforeAnimations + partIndex * TimeBetweenPartAnimations);

        // A lifted comparison with null stars is false, so a locked part returns true only through
        // locked.
        return locked || stars < MinRequiredStarCount;
    }

    /// <summary>Points a tooltip at the item the filter picks (none if it picks none); Deannotate removes it.</summary>
    public void Annotate(string message, Func<IList<TView>, TView> filter)
    {
        Deannotate();
        var item = filter(partItems);
        if (item != null)
            annotation = UIAnnotationAnchorExtensions.Annotate(item.gameObject, message);
    }

    public void Deannotate()
    {
        if (annotation != null)
            annotation.Dismiss();
        // Cleared even when there was no annotation, so the next Annotate always starts empty.
        annotation = null;
    }

    protected abstract void PopulatePartItem(TView item, int partIndex, int? stars, bool endScreen, float delay);
    protected abstract int GetStarCount(int partIndex, bool endScreen);
}
