/*
 * Turns a song choice into a menu action: when fired, it sends the song's own action string, or
 * one built from its id and part, to the page's action handler. The other event callbacks do
 * nothing.
 */
using System;
using UnityEngine;


public class IVSongEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
	public SongSelectionData SongData;
	public System.TimeSpan JumpPosition;

	//Loop
	public System.TimeSpan LoopStart { get; set; }
	public System.TimeSpan LoopDuration { get; set; }
	public bool HasLoop { get; set; }

	public void ExecuteEvent(InteractiveVideoMenuPage menuPage)
	{
		string action = SongData.SongAction;
		if (string.IsNullOrEmpty(action))
		{
			action = string.Format("[song]:{0}:{1}", SongData.SongId, SongData.SongPart);
		}
		// The action goes through MenuPage's static Instance, not through the menuPage argument.
		MenuPage<InteractiveVideoMenuPage>.Instance.ProcessAction(action);
	}

	public void ClearEvent(InteractiveVideoMenuPage menuPage)
	{
	}

	public void Update(System.TimeSpan playheadPosition, InteractiveVideoMenuPage menuPage)
	{
	}

	public void CancelEvent(InteractiveVideoMenuPage menuPage)
	{
	}

	public void UpdateSeekPosition(System.TimeSpan playheadPosition)
	{
	}

	#region unused interface functions
	public TimeRange ActiveTimeRange { get; set; }
	#endregion
}
