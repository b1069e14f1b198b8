/*
 * Raises the video player to reveal a row of option buttons during part of the interactive video.
 * ExecuteEvent moves the player's bottom edge up and fades the buttons in while filling them from
 * DisplayedOptions. ClearEvent moves the edge back down, fades the buttons out and clears the
 * options once the fade ends. Update loops playback or pauses at set points, using a pause index
 * that UpdateSeekPosition moves after a seek.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class IVWidgetListAnimationEvent : InteractiveVideoMenuPage.IInteractiveEvent
{	
	const float MoveDuration = 1f;

	const float WidgetListYMoveShowPosition = 150f;

	const float WidgetListYMoveHidePosition = 0f;

	//Loop
	public System.TimeSpan LoopStart { get; set; }
	public System.TimeSpan LoopDuration { get; set; }
	public bool HasLoop { get; set; }

	public List<TimeSpan> PauseTimes;
	public List<EventActionButtonData> DisplayedOptions;

	TimeSpan _lastPlayheadPosition;
	int _currentPauseTimeIndex;
	bool _isPauseTimeIndexIncrementing = true;

	public void ExecuteEvent(InteractiveVideoMenuPage menuPage)
	{
		MoveywidgetContainer(menuPage, WidgetListYMoveShowPosition, null);
		
		menuPage.SetupVisibleOptions(DisplayedOptions);
	}

	public void ClearEvent(InteractiveVideoMenuPage menuPage)
	{
		MoveywidgetContainer(menuPage, WidgetListYMoveHidePosition, () => 
		{
			menuPage.SetupVisibleOptions(null);
		});
	}

	public void Update(System.TimeSpan playheadPosition, InteractiveVideoMenuPage menuPage)
	{
		if (HasLoop)
		{
			if (playheadPosition > LoopDuration)
			{
				menuPage.UIVideoPlayer.CurrentPlaybackTime = LoopStart;
			}
		}
		else
		{
			// Here the flag guards both branches, so once the last pause time is passed no more
			// pauses happen until a seek sets the flag again.
			if (_isPauseTimeIndexIncrementing == true && PauseTimes.Count > 0)
			{
				if (_lastPlayheadPosition <= PauseTimes[_currentPauseTimeIndex] && playheadPosition > PauseTimes[_currentPauseTimeIndex])
				{
					// With PauseTimes [5s, 10s], a last position of 4.9s and a current one of 5.1s
					// pause here. After resuming, the next update past 5s moves the index on to
					// 10s.
					menuPage.UIVideoPlayer.OnPauseButtonPressed();
				}
				else if (playheadPosition > PauseTimes[_currentPauseTimeIndex])
				{
					//Continue to the next pause point
					++_currentPauseTimeIndex;
					if (_currentPauseTimeIndex >= PauseTimes.Count)
					{
						_currentPauseTimeIndex = PauseTimes.Count -1;
						_isPauseTimeIndexIncrementing = false;
					}
				}
			}
		}

		_lastPlayheadPosition = playheadPosition;
	}

	public void CancelEvent(InteractiveVideoMenuPage menuPage)
	{

	}

	public void UpdateSeekPosition(System.TimeSpan playheadPosition)
	{
		for (int index = 0; index < PauseTimes.Count; ++index)
		{
			// Targets the first pause time strictly after the seek position; seeking past all of
			// them leaves the state unchanged.
			if (playheadPosition < PauseTimes[index])
			{
				_currentPauseTimeIndex = index;
				_isPauseTimeIndexIncrementing = true;
				break;
			}
		}
	}

	void MoveywidgetContainer (InteractiveVideoMenuPage menuPage, float moveRTYPosition, Action completionCallback)
	{
		var container = menuPage.UIVideoPlayer.transform as RectTransform;

		if (container == null || menuPage.OptionButtonsCanvasGroup == null)
		{
			return;
		}

		// Buttons take input only at the show position of 150. The hide position disables them at
		// once, before the fade-out finishes.
		menuPage.OptionButtonsCanvasGroup.interactable = moveRTYPosition >= WidgetListYMoveShowPosition;
		DOTween.To(() => container.offsetMin, x => container.offsetMin = x, new Vector2(container.offsetMin.x, moveRTYPosition), MoveDuration);
		var optionsAlphaAnimation = menuPage.OptionButtonsCanvasGroup.DOFade((moveRTYPosition < WidgetListYMoveShowPosition) ? 0f : 1f, MoveDuration);
		optionsAlphaAnimation.OnComplete(() =>
		{
			if (completionCallback != null)
			{
				completionCallback();
			}
		});
	}

	#region unused interface functions
	public TimeRange ActiveTimeRange { get; set;}
	#endregion
}
