/*
 * Provides two interactive events that drive widgets on an InteractiveVideoMenuPage as video time
 * moves. WideModeEvent shows a chase-note widget and pauses the player each time playback crosses
 * the next pause time, comparing the previous frame's time with the current one.
 * UpdateSeekPosition re-aims it after a seek. PitchDrawerEvent creates a fading pitch-drawer
 * widget. From format version 1 it pauses the video until drawing completes; otherwise it follows
 * video time. Its background brightens while time is inside DrawingTimeRange.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;
using Zenject;

public class WideModeEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
    private const float Alpha = 0.33f;

    public List<TimeSpan> PauseTimes;
	private TimeSpan timeChecker = TimeSpan.Zero;
	private int pauseIndex = 0;
	private bool checkForNextPauses = true;

	public TrainingPianoRollRangeComputer ChaseNotedata { get; set; }

	public TimeRange ActiveTimeRange { get; set; }

	public TimeSpan LoopStart { get; set; }

    public TimeSpan LoopDuration { get; set; }

    public bool HasLoop { get; set; }

    public void ExecuteEvent(InteractiveVideoMenuPage editor)
	{
		editor.SetupChaseVoiceNote(ChaseNotedata, Alpha);
	}

	public void ClearEvent(InteractiveVideoMenuPage editor) 
	{
		editor.DisableWidgetArea();
	}

	public void Update(TimeSpan videoTime, InteractiveVideoMenuPage editor) 
	{
		if (PauseTimes == null || PauseTimes.Count == 0)
		{
			// Keeps the previous-frame time current even when there are no pauses.
			timeChecker = videoTime;
			return;
		}

		// Pauses on the frame that crosses the pause time. For example, with a pause at 12s, a
		// previous frame at 11.9s and a current one at 12.1s, the player pauses. On the next frame
		// timeChecker is past 12s, so the branch below advances the index.
		if (timeChecker <= PauseTimes[pauseIndex] && videoTime > PauseTimes[pauseIndex])
		{
			editor.UIVideoPlayer.OnPauseButtonPressed();
		}
		else if (checkForNextPauses && PauseTimes.Count > 0 && videoTime > PauseTimes[pauseIndex])
		{
			pauseIndex++;
			if (pauseIndex >= PauseTimes.Count)
			{
				pauseIndex = PauseTimes.Count - 1;
				checkForNextPauses = false;
			}
		}

		timeChecker = videoTime;
    }

	public void CancelEvent(InteractiveVideoMenuPage editor) 
	{
		editor.DisableWidgetArea();
	}

	/// <summary>
	/// Points the index at the first pause after the seek target and re-enables advancing. If the
	/// target is past every pause, the state is left unchanged. PauseTimes must be non-null here.
	/// </summary>
	public void UpdateSeekPosition(TimeSpan videoTime)
	{
		for (int i = 0; i < PauseTimes.Count; ++i)
		{
			if (videoTime < PauseTimes[i])
			{
				pauseIndex = i;
				checkForNextPauses = true;
				break;
			}
		}
	}
}

public class PitchDrawerEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
	private const float SHOW_ALPHA = 0.5f;
	private const float HIDE_ALPHA = 0.25f;
	private const float HIGH_ALPHA = 0.75f;

	private InteractiveVideoPitchDrawer drawer = null;
	private InteractiveVideoMenuPage parent = null;
	/// <summary>
	/// Remembers the last target alpha for the background so that a tween starts only when the
	/// target changes.
	/// </summary>
	private float cachedAlpha = HIDE_ALPHA;

	public TimeRange DrawingTimeRange { get; set; }

	public TimeRange ActiveTimeRange { get; set; }

	public TimeSpan LoopStart { get; set; }

	public TimeSpan LoopDuration { get; set; }

	public bool HasLoop { get; set; }

	public void ExecuteEvent(InteractiveVideoMenuPage editor)
	{
		if(editor.Content == null || editor.PitchDrawerPrefab == null)
		{
			return;
		}

		// The drawer is created under editor.Content. parent is kept for DrawCompletedHandler.
		drawer = InstantiateExtensions.InstantiateAndPrepare<InteractiveVideoPitchDrawer>(editor.Content, editor.PitchDrawerPrefab, false);
		if (drawer != null)
		{
			drawer.Initialize(editor.Wel);
			drawer.MainCanvasGroup.alpha = 0.0f;
			drawer.MainCanvasGroup.DOFade(1.0f, 0.5f);

			parent = editor;

			drawer.SetDuration(DrawingTimeRange.Duration);
			// From version 1 the drawer sets the pace: the video pauses until DrawCompleted fires.
			// Earlier versions instead follow video time through DrawingTimeRange and
			// UpdateTimeIndicator.
			if(parent.TaskData.FormatVersion >= 1)
			{
				drawer.WidgetVersion = parent.TaskData.FormatVersion;
				drawer.IgnoreLineBreaks(true);
				drawer.DrawCompleted.AddListener(DrawCompletedHandler);
				parent.UIVideoPlayer.OnPauseButtonPressed();
			}
			else
			{
				drawer.DrawingTimeRange = this.DrawingTimeRange;
			}
		}
	}

	public void ClearEvent(InteractiveVideoMenuPage editor)
	{
		if(drawer != null)
		{
			drawer.MainCanvasGroup.alpha = 1.0f;
			// The range update and destruction run only after the 0.5s fade-out finishes.
			drawer.MainCanvasGroup.DOFade(0.0f, 0.5f).OnComplete(delegate() 
			{
				editor.UpdateMaxMinRange(drawer.CalibratorMinMidiValue, drawer.CalibratorMaxMidiValue);
				UnityEngine.GameObject.Destroy(drawer.gameObject);
			});
		}
	}

	public void Update(TimeSpan videoTime, InteractiveVideoMenuPage editor)
	{
		if (drawer == null)
		{
			return;
		}

		if (drawer.WidgetVersion == 0)
		{
			drawer.UpdateTimeIndicator(videoTime);
		}

		UpdatePitchDrawerBackground(videoTime);
	}

	public void CancelEvent(InteractiveVideoMenuPage editor)
	{
	}

	public void UpdateSeekPosition(TimeSpan videoTime)
	{
	}

	public void DrawCompletedHandler()
	{
		drawer.DrawCompleted.RemoveListener(DrawCompletedHandler);
		parent.UIVideoPlayer.OnPlayButtonPressed();
	}

	private void UpdatePitchDrawerBackground(TimeSpan videoTime)
	{
		if (drawer.BackgroundImage == null)
		{
			return;
		}

		// The bounds are strict, so a time exactly at Start or End counts as outside.
		bool isWithinDuration = DrawingTimeRange.Start < videoTime && videoTime < DrawingTimeRange.End;

		// Skips the tween when the target alpha already matches. Because cachedAlpha starts at
		// HIDE_ALPHA, nothing changes before time first enters the range.
		if ((!isWithinDuration && cachedAlpha == HIDE_ALPHA) ||
			(isWithinDuration && cachedAlpha == HIGH_ALPHA))
		{
			return;
		}

		Color color = drawer.BackgroundImage.color;
		color.a = isWithinDuration ? HIGH_ALPHA : HIDE_ALPHA;

		cachedAlpha = color.a;

		// Stops any running color tween so that two tweens do not fight over the color.
		drawer.BackgroundImage.DOKill();
		drawer.BackgroundImage.DOColor(color, 0.5f);
	}

}
