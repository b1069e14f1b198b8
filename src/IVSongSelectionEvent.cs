/*
 * Shows a pooled list of song choices beside the interactive video and pauses playback at set
 * points while it is active. ExecuteEvent builds the list, then slides the player's right edge
 * inward while the list fades in. ClearEvent reverses the slide and fade, and destroys the list
 * once the fade ends. Update and UpdateSeekPosition share a pause index and flag.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


public class IVSongSelectionEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
	private const float MoveDuration = 0.5f;

	private const float PlaceSongListMove = -600f;

	//Polling
	System.TimeSpan _lastPlayheadPosition;
	/// <summary>
	/// Index into PauseTimes of the pause point being watched; the walk treats PauseTimes as
	/// ascending.
	/// </summary>
	int _currentPauseTimeIndex;
	bool _isPauseTimeIndexIncrementing = true;

	//Loop
	public System.TimeSpan LoopStart { get; set; }
	public System.TimeSpan LoopDuration { get; set; }
	public bool HasLoop { get; set; }

	public List<TimeSpan> PauseTimes;
	public List<SongSelectionData> DisplayedSongData;

	InteractiveVideoSongPooledListView _instantiatedPooledListView;

	public void CancelEvent(InteractiveVideoMenuPage menuPage)
	{
		ClearEvent(menuPage);
	}

	public void ClearEvent(InteractiveVideoMenuPage menuPage)
	{
		MoveContainer(menuPage, 0, ()=>
		{
			if (_instantiatedPooledListView == null)
			{
				return;
			}
			GameObject.Destroy(_instantiatedPooledListView.gameObject);
		});
	}

	public void ExecuteEvent(InteractiveVideoMenuPage menuPage)
	{
		_instantiatedPooledListView = InstantiateExtensions.InstantiateAndPrepare<InteractiveVideoSongPooledListView>(menuPage.Content, menuPage.SongPooledListViewPrefab);
		_instantiatedPooledListView.AddItems(DisplayedSongData);

		MoveContainer(menuPage, PlaceSongListMove, null);
	}

	public void Update(System.TimeSpan playheadPosition, InteractiveVideoMenuPage menuPage)
	{
		//Continue OR pause
		if (PauseTimes.Count > 0 && _lastPlayheadPosition <= PauseTimes[_currentPauseTimeIndex] && playheadPosition > PauseTimes[_currentPauseTimeIndex])
		{
			// Pauses only on the frame the playhead crosses the watched time. With PauseTimes [5s,
			// 10s], a last position of 4.9s and a current one of 5.1s pause here. After resuming,
			// both positions exceed 5s, so the else branch moves the index on to 10s.
			menuPage.UIVideoPlayer.OnPauseButtonPressed();
		}
		else if (_isPauseTimeIndexIncrementing == true && PauseTimes.Count > 0 && playheadPosition > PauseTimes[_currentPauseTimeIndex])
		{
			//Continue to the next pause point
			++_currentPauseTimeIndex;
			// Past the last pause the index is clamped and advancing stops; the pause branch above
			// ignores the flag, so it can still fire if the last time is crossed again.
			if (_currentPauseTimeIndex >= PauseTimes.Count)
			{
				_currentPauseTimeIndex = PauseTimes.Count -1;
				_isPauseTimeIndexIncrementing = false;
			}
		}
		
		_lastPlayheadPosition = playheadPosition;
	}

	public void UpdateSeekPosition(System.TimeSpan playheadPosition)
	{
		//Adjust pauseTimeIndex to simulate paused state
		for (int i = 0; i < PauseTimes.Count; i++)
		{
			// Targets the first pause time strictly after the seek position; seeking to or past
			// every pause time leaves the state unchanged.
			if (playheadPosition < PauseTimes[i])
			{
				_currentPauseTimeIndex = i;
				_isPauseTimeIndexIncrementing = true;
				return;
			}
		}
	}

	void MoveContainer (InteractiveVideoMenuPage menuPage, float xPosition, Action completionCallback)
	{
		var container = menuPage.UIVideoPlayer.transform as RectTransform;

		if (container == null)
		{
			return;
		}

		DOTween.To(() => container.offsetMax, x => container.offsetMax = x, new Vector2(xPosition, container.offsetMin.y), MoveDuration);
		// A negative xPosition means showing, so the list fades in; zero fades it out. The
		// callback is tied to this fade, and it never runs when the player's transform is not a
		// RectTransform.
		var resultAnimation = _instantiatedPooledListView.GetComponent<CanvasGroup>().DOFade((xPosition < 0) ? 1f : 0f, MoveDuration);
		resultAnimation.OnComplete(()=> 
		{
			if (completionCallback != null)
			{
				completionCallback();
			}
		});
	}

	#region unused interface functions
	public TimeRange ActiveTimeRange { get; set; }
	#endregion
}
