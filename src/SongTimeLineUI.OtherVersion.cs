/*
 * Ties a song timeline slider and two loop-bracket sliders to the current exercise audio track,
 * with slider values running from 0 to 1 across the song's playback range. Each frame the thumb
 * follows the playback position unless the user holds it; while it is held, the slider drives
 * seeking instead. Bracket drags write new loop start and end times to the track, then redraw both
 * brackets from the track's values. Awake subscribes to exercise and practice-mode events and
 * OnDestroy removes the same handlers; the controls respond only in practice mode.
 */
using System;
using UnityEngine;

public class SongTimeLineUI : MonoBehaviour
{
	private TimeRange range;

	public UISlider slider;

	public UISlider leftLoopBracket;

	public UISlider rightLoopBracket;

	private bool timeSliderPressed;

	/// <summary>
	/// Resets the brackets to the full range; callers that know the loop times overwrite them
	/// afterwards, as UpdateSongPlaybackRange does.
	/// </summary>
	public void SetTimeRange(TimeRange timeRange)
	{
		range = timeRange;
		leftLoopBracket.value = 0f;
		rightLoopBracket.value = 1f;
	}

	/// <summary>
	/// Clamped so that times outside the range pin the slider to an end: a fraction of 1.2 gives 1
	/// and -0.3 gives 0.
	/// </summary>
	public float TimeToSliderValue(TimeSpan time)
	{
		return Mathf.Clamp((float)range.PositionToFractionOfRange(time), 0f, 1f);
	}

	public TimeSpan SliderValueToTime(float value)
	{
		// This is the exact inverse of TimeToSliderValue: value 0 maps to range start.
		return range.FractionOfRangeToPosition(value);
	}

	/// <summary>
	/// Fires on press and on release; a release seeks with true as the last-status flag, while
	/// seeks from Update during the drag pass false.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		timeSliderPressed = isPressed;
		if (!timeSliderPressed)
		{
			SetSongPositionBySlider(true);
		}
	}

	private void Awake()
	{
		EventManager.Subscribe(EventManager.EventName.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
		UpdateSongPlaybackRange();
		MainGameplayController.OnPracticeModeEnabled += HandlePracticeModeStatus;
		// Applies the current mode immediately instead of waiting for the next event.
		HandlePracticeModeStatus(SingletonBehaviour<MainGameplayController>.Instance.InPracticeMode);
		leftLoopBracket.onDragFinished += OnLoopStartBracketDragFinished;
		rightLoopBracket.onDragFinished += OnLoopEndBracketDragFinished;
	}

	private void OnDestroy()
	{
		EventManager.Unsubscribe(EventManager.EventName.ExerciseDefinitionChanged, HandleExerciseDefinitionChanged);
		MainGameplayController.OnPracticeModeEnabled -= HandlePracticeModeStatus;
		leftLoopBracket.onDragFinished -= OnLoopStartBracketDragFinished;
		rightLoopBracket.onDragFinished -= OnLoopEndBracketDragFinished;
	}

	private void HandleExerciseDefinitionChanged(object sender, string eventArgs)
	{
		UpdateSongPlaybackRange();
	}

	private void HandlePracticeModeStatus(bool practiceMode)
	{
		// With practice mode off, the slider's collider is disabled and the thumb and both
		// brackets are hidden, so the timeline only displays progress.
		slider.GetComponent<Collider>().enabled = practiceMode;
		slider.thumb.gameObject.SetActive(practiceMode);
		leftLoopBracket.gameObject.SetActive(practiceMode);
		rightLoopBracket.gameObject.SetActive(practiceMode);
	}

	public void UpdateSongPlaybackRange()
	{
		TimeRange playbackRange = LanleTor.DspSongAccess.GetSongCorrespondingToExercise().PlaybackRange;
		SetTimeRange(playbackRange);
		SetLoopingBracketsActualLoopingTimes();
	}

	private void Update()
	{
		ExerciseAudioTrack currentExerciseAudioTrack = GetCurrentExerciseAudioTrack();
		if (!(currentExerciseAudioTrack == null))
		{
			// While the thumb is held, playback does not overwrite it, so the user's drag position
			// wins; seeking is skipped while the track is paused.
			if (timeSliderPressed)
			{
				if (currentExerciseAudioTrack.PlaybackStatus != PlaybackState.Paused)
				{
					SetSongPositionBySlider(false);
				}
			}
			else
			{
				slider.value = TimeToSliderValue(currentExerciseAudioTrack.CurrentPlaybackPosition);
			}
		}
	}

	private ExerciseAudioTrack GetCurrentExerciseAudioTrack()
	{
		return LanleTor.DspSongAccess.GetExerciseAudioTrack();
	}

	/// <summary>
	/// Reads the times back from the track instead of reusing the dragged values, so if the track
	/// adjusts them, the brackets show the adjusted times.
	/// </summary>
	private void SetLoopingBracketsActualLoopingTimes()
	{
		ExerciseAudioTrack currentExerciseAudioTrack = GetCurrentExerciseAudioTrack();
		leftLoopBracket.value = TimeToSliderValue(currentExerciseAudioTrack.LoopStartTime);
		rightLoopBracket.value = TimeToSliderValue(currentExerciseAudioTrack.LoopEndTime);
	}

	private void OnLoopStartBracketDragFinished()
	{
		ExerciseAudioTrack currentExerciseAudioTrack = GetCurrentExerciseAudioTrack();
		currentExerciseAudioTrack.LoopStartTime = SliderValueToTime(leftLoopBracket.value);
		SetLoopingBracketsActualLoopingTimes();
	}

	private void OnLoopEndBracketDragFinished()
	{
		ExerciseAudioTrack currentExerciseAudioTrack = GetCurrentExerciseAudioTrack();
		currentExerciseAudioTrack.LoopEndTime = SliderValueToTime(rightLoopBracket.value);
		SetLoopingBracketsActualLoopingTimes();
	}

	private void SetSongPositionBySlider(bool playPauseStatusAfterSeek)
	{
		TimeSpan t = SliderValueToTime(slider.value);
		ExerciseAudioTrack currentExerciseAudioTrack = GetCurrentExerciseAudioTrack();
		currentExerciseAudioTrack.SeekPlaybackPosition(t, playPauseStatusAfterSeek, true);
	}
}
