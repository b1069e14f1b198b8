/*
 * Lists song choices in pooled rows; the no-results hooks are empty, so an empty list shows
 * nothing extra.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoSongPooledListView : PooledListView<InteractiveVideoSongPooledRow, SongSelectionData>
{
	protected override void ShowNoResults()
	{
		
	}

	protected override void HideNoResults()
	{
	}
}
