/*
 * A pooled song list whose no-results hooks show and hide nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class InteractiveVideoSongPooledListView : PooledListView<InteractiveVideoSongPooledRow, SongEntryData>
{
    protected override void ShowNoResults()
    {
        return;
    }

    protected override void HideNoResults()
    {
        return;
    }
}
