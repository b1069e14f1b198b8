using UnityEngine;

/// <summary>
/// Base of the rows that the game's list views (PagedListView, PooledListView, SnappingScrollView)
/// create from a prefab, reuse, and fill with one model each through Initialize. A paged row is a
/// pooled row, so the same row type serves both kinds of list.
/// </summary>
public abstract class PagedListRow<TModel> : PooledListRow<TModel>
{
}
