/*
 * Builds a snapping view whose pages are the active direct children of the content. Refresh
 * collects those children again and then reapplies the dots, page clamping and arrows through
 * UpdateItems.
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
        Refresh();
    }

    public void Refresh()
    {
        ItemViews.Clear();

        foreach (Transform item in this.ScrollRect.content)
        {
            if (item.gameObject.activeSelf)
                ItemViews.Add(item);
        }

        this.UpdateItems();
    }
}
