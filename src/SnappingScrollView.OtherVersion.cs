/*
 * Adds a model list to the snapping scroll view: Clear and AddRange change the list, then
 * UpdateItems creates or destroys rows from ItemPrefab to match it and initializes each row with
 * its model before the base update runs.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SnappingScrollView<TModel, TView> : SnappingScrollView<TView>
    where TView : PagedListRow<TModel>
{
    public TView ItemPrefab;

    private List<TModel> items = new List<TModel>();

    public override int ItemCount
    {
        get { return items.Count; }
    }

    public void Clear()
    {
        items.Clear();
        UpdateItems();
    }

    public void AddRange(IEnumerable<TModel> dataItems)
    {
        items.AddRange(dataItems);
        UpdateItems();
    }

    protected override void UpdateItems()
    {
        // Rows are added or removed at the end only, so remaining rows are reused and just
        // re-initialized.
        while (ItemViews.Count < ItemCount)
        {
            ItemViews.Add(InstantiateExtensions.InstantiateAndPrepare(ScrollRect.content, ItemPrefab));
        }
        while (ItemCount < ItemViews.Count)
        {
            Destroy(ItemViews[ItemViews.Count - 1].gameObject);
            ItemViews.RemoveAt(ItemViews.Count - 1);
        }

        for (int i = 0; i < ItemCount; i++)
        {
            TView instance = ItemViews[i];
            instance.Initialize(items[i]);
        }

        base.UpdateItems();
    }
}
