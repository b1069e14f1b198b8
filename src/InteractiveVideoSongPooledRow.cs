/*
 * Shows one song title per pooled row and, on click, sends the song's action to the interactive
 * video page.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoSongPooledRow : PooledListRow<SongSelectionData>
{
	private SongSelectionData songData;
	public Text TitleLabel;
	public Button TitleButton;

	public override void Initialize(SongSelectionData _songData)
	{
		TitleLabel.text = _songData.SongTitle;
		songData = _songData;
	}
	
	
	public void SongButtonWasClicked()
	{

		string action = songData.SongAction;
		if (action == null || action.Length == 0)
		{
			// Without a stored action, builds one such as [song]:abc:2, which has no reaction
			// fields.
			action = string.Format("[song]:{0}:{1}", songData.SongId, songData.SongPart);
		}

		MenuPage<InteractiveVideoMenuPage>.Instance.ProcessAction(action);
	}
}
