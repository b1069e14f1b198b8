using System.Collections.Generic;
using System.Linq;

public class PublicProfileSongList : PooledListView<ContentListRow, ContentListItem>
{
    /// <summary>
    /// Clear first so switching tabs replaces the list rather than appending. Cast throws
    /// InvalidCastException if an element is not a ContentListItem.
    /// </summary>
    public void Initialize(IEnumerable<V3SongListElement> inSongList)
    {
        Clear();

        AddItems(inSongList.Cast<ContentListItem>().ToList());
        foreach (var item in Items)
        {
            item.InPublicProfile = true;
        }
    }

    /// <summary>
    /// Both overrides are empty, so the 'No results' view never appears, even for an empty list.
    /// </summary>
    protected override void ShowNoResults()
    {
        // Intentionally empty to disable 'No results' when list is empty.
    }

    protected override void HideNoResults()
    {
        // Intentionally empty to disable 'No results' when list is empty.
    }
}
