/*
 * Uses the active direct children of the scroll content as pages, rebuilding ItemViews from them
 * in Awake and on each Refresh before running the base UpdateItems.
 */
using UnityEngine;

public class TransformSnappingScrollView : SnappingScrollView<Transform>
{
    public override int ItemCount
    {
        get { return ItemViews.Count; }
    }

    protected override void Awake()
    {
        base.Awake();
        this.Refresh();
    }

    public void Refresh()
    {
        ItemViews.Clear();
        // Find the item views ourself so that the list is refreshable.
        foreach (Transform child in ScrollRect.content)
        {
            // Inactive children are skipped, so deactivating a child and calling Refresh removes
            // its page.
            if (child.gameObject.activeSelf)
            {
                ItemViews.Add(child);
            }
        }
        UpdateItems();
    }
}
