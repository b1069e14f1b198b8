using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PublicProfileSongList : PooledListView<ContentListRow,
    IContentData>
{
    /// <summary>
    /// Replaces any previous songs. Rows are flagged only after AddItems has created them.
    /// </summary>
    public void Initialize(IEnumerable<Song> songs)
    {
        Clear();
        AddItems(songs.Cast<IContentData>().ToList(), false);

        // In public profile, don't show any extra buttons in the song rows.
        // People shouldn't be able to do pretty much anything to other peoples'
        // songs, in fact. Set this flag unconditionally.
        foreach (var row in Items)
        {
            row.InPublicProfile = true;
        }
    }

    /// <summary>
    /// An empty list shows nothing extra, since both overrides do no work.
    /// </summary>
    protected override void ShowNoResults()
    {
    }

    protected override void HideNoResults()
    {
    }
}
