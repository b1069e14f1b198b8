/*
 * Shows a vocal range calibrator beside the interactive video. ExecuteEvent slides the player's
 * left edge inward and fades the option buttons in, then sets up the calibrator once that fade
 * ends. ClearEvent slides the player back, fades the options out and disables the widget area.
 * Update either loops playback or pauses at set points, using a pause index that
 * UpdateSeekPosition moves after a seek.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public class IVVocalCalibratorEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
	const float MoveDuration = 1f;

	const float MoveScale = .33f;

	//Loop
	public System.TimeSpan LoopStart { get; set; }
	public System.TimeSpan LoopDuration { get; set; }
	public bool HasLoop { get; set; }

	public List<TimeSpan> PauseTimes;

	TimeSpan _lastPlayheadPosition;
	int _currentPauseTimeIndex;
	bool _isPauseTimeIndexIncrementing = true;

	public void ExecuteEvent(InteractiveVideoMenuPage menuPage)
	{
		float activeWidth = menuPage.PageWidth;
		// With MoveScale 0.33 the left offset is 67% of PageWidth, so 1200 gives 804. If the
		// player transform or option group is missing, no tween runs and the calibrator is never
		// set up.
		MoveywidgetContainer(menuPage, activeWidth, () => menuPage.SetupVocalRangeCalibrator(MoveScale));
	}

	public void ClearEvent(InteractiveVideoMenuPage menuPage)
	{
		MoveywidgetContainer(menuPage, 0f, null, true);

		menuPage.DisableWidgetArea();
	}

	public void Update(System.TimeSpan playheadPosition, InteractiveVideoMenuPage menuPage)
	{
		// A loop takes priority over pausing: once the playhead passes LoopDuration, playback
		// jumps back to LoopStart.
		if (HasLoop)
		{
			if (playheadPosition > LoopDuration)
			{
				menuPage.UIVideoPlayer.CurrentPlaybackTime = LoopStart;
			}
		}
		else
		{
			if (PauseTimes.Count > 0)
			{
				if (_lastPlayheadPosition <= PauseTimes[_currentPauseTimeIndex] && playheadPosition > PauseTimes[_currentPauseTimeIndex])
				{
					// Pauses only on the frame the playhead crosses the watched time; the next
					// update past that time advances the index.
					menuPage.UIVideoPlayer.OnPauseButtonPressed();
				}
				else if (_isPauseTimeIndexIncrementing && PauseTimes.Count > 0 && playheadPosition > PauseTimes[_currentPauseTimeIndex])
				{
					++_currentPauseTimeIndex;
					if (_currentPauseTimeIndex >= PauseTimes.Count)
					{
						// The index is clamped at the last pause time, and advancing stops until
						// UpdateSeekPosition picks a later time.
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
		// Unlike ClearEvent, this runs no slide or fade back.
		menuPage.DisableWidgetArea();
	}

	public void UpdateSeekPosition(System.TimeSpan playheadPosition)
	{
		for (int index = 0; index < PauseTimes.Count; ++index)
		{
			if (playheadPosition < PauseTimes[index])
			{
				_currentPauseTimeIndex = index;
				_isPauseTimeIndexIncrementing = true;
				break;
			}
		}
	}

	void MoveywidgetContainer (InteractiveVideoMenuPage menuPage, float moveRTWidth, Action completionCallback, bool hideOptions = false)
	{
		var container = menuPage.UIVideoPlayer.transform as RectTransform;

		if (container == null || menuPage.OptionButtonsCanvasGroup == null)
		{
			return;
		}

		var newContainerWidth = (hideOptions == true) ? 0f : moveRTWidth - moveRTWidth*MoveScale;

		DOTween.To(() => container.offsetMin, x => container.offsetMin = x, new Vector2(newContainerWidth, container.offsetMin.y), MoveDuration);
		var optionsAlphaAnimation = menuPage.OptionButtonsCanvasGroup.DOFade((hideOptions == true) ? 0f : 1f, MoveDuration);
		optionsAlphaAnimation.OnComplete(() =>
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
