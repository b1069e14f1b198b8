using UnityEngine;

/// <summary>
/// Base of the rows that the game's list views (PagedListView, PooledListView, SnappingScrollView)
/// create from a prefab, reuse, and fill with one model each through Initialize.
/// </summary>
public abstract class PagedListRow<TModel> : MonoBehaviour
{
    /// <summary>Shows the given model in this row; a reused row is given its new model the same way.</summary>
    public abstract void Initialize(TModel item);
}
