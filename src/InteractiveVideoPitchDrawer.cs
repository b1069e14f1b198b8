/*
 * Draws the sung pitch as a line while a time indicator sweeps across the widget. On voiced
 * frames, UpdateUI lets Update advance elapsedTime, moves the indicator itself when WidgetVersion
 * is above zero, and adds a point at the indicator's x. The indicator sits at elapsed time over
 * eventDuration, or at the playback time within DrawingTimeRange when a time is passed in.
 * DrawCompleted fires once elapsed time reaches the duration less the safe-area margin.
 */
using DG.Tweening;
using UnityEngine;
using Drasaren.WelEvaluator;
using System;
using UnityEngine.Events;
using UnityEngine.UI;

public class InteractiveVideoPitchDrawer : VoicePitchBase
{
	public UnityEvent DrawCompleted;
	[SerializeField]
	private UILineRenderer lineRenderer;
	[SerializeField]
	private RectTransform ballIndicator;
	public CanvasGroup MainCanvasGroup;
	public RectTransform TimeIndicatorRectTransform;
	public Image BackgroundImage;
	public RectTransform MicrophoneIcon;
	public int WidgetVersion { get; set; }
	public TimeRange DrawingTimeRange { get; set; }

	private float eventDuration;
	private float elapsedTime;
	private bool checkTime;
	private float xNormalizedPosition;
	private float? safeAreaPositionOffset;
	private bool drawCompleted;
	private const float MicAnimationTime = 0.8f;
	private const float MicGrowScale = 1.5f;
	private const float MicNormalScale = 1;

	private void Awake()
	{
		// The widget's rect height, later used to scale the ball's position.
		visualRange = GetComponent<RectTransform>().rect.height;
	}

	private void Update()
	{
		if (checkTime)
		{
			elapsedTime += Time.deltaTime;
		}
	}

	protected override void UpdateUI(float _normalizedDisplayedMidi, float _normalizedLocalHalftoneDistance, bool _isVoiced)
	{
		if (!_isVoiced)
		{
			// Unvoiced frames stop the elapsed-time clock and add no points.
			checkTime = false;
			return;
		}

		checkTime = true;

		if (WidgetVersion > 0)
		{
			UpdateTimeIndicator();
		}

		float oldXPosition = xNormalizedPosition;
		xNormalizedPosition = TimeIndicatorRectTransform.anchorMax.x;

		// No new point is added unless the indicator moved since the last voiced frame.
		if (oldXPosition == xNormalizedPosition)
			return;

		// Only process UI changes if the time indicator is visible on screen
		if (xNormalizedPosition > 0.0f && xNormalizedPosition < 1.0f)
		{
			lineRenderer.AddPoint(xNormalizedPosition, _normalizedLocalHalftoneDistance);

			var position = (visualRange) * lineRenderer.LastRelativePosition;

			ballIndicator.SetAnchoredPositionX(position);
		}
	}

	public void UpdateTimeIndicator(TimeSpan? _currentPlaybackTime = null)
	{
		if (TimeIndicatorRectTransform == null)
			return;

		double normalizedTime = 0.0;
		// For example, a 10-second duration with a 0.1 offset gives a 9-second threshold; since
		// the jump starts the clock at 1 second, both ends lose the same share.
		float elapsedDurationOffset = safeAreaPositionOffset != null ? eventDuration - (eventDuration * safeAreaPositionOffset.Value) : eventDuration;

		if (_currentPlaybackTime != null)
		{
			// For example, a 10–20 second range at 15 seconds gives 0.5; a value left of the
			// indicator means playback went back, so the line is cleared.
			normalizedTime = (_currentPlaybackTime.Value.TotalSeconds - DrawingTimeRange.Start.TotalSeconds) / DrawingTimeRange.Duration.TotalSeconds;
			if (TimeIndicatorRectTransform.anchorMax.x > normalizedTime)
				VideoRewinded((float)normalizedTime);
		}
		else
		{
			// DrawCompleted fires once, on the first call after the threshold.
			if (!drawCompleted && elapsedTime >= elapsedDurationOffset && DrawCompleted != null) 
			{
				drawCompleted = true;
				DrawCompleted.Invoke();
			}
			normalizedTime = elapsedTime / eventDuration; // Convert to across all duration
		}

		TimeIndicatorRectTransform.anchorMin = new Vector2((float)normalizedTime, 0);
		TimeIndicatorRectTransform.anchorMax = new Vector2((float)normalizedTime, 1);
	}

	public override void Initialize(WelEvaluator _Wel)
	{
		LowestMidiValue = PrivarenSettings.VoiceLowestMidiValue;
		HighestMidiValue = PrivarenSettings.VoiceHighestMidiValue;
		base.Initialize(_Wel);

		lineRenderer.SetXRange(0.0f, 1.0f);
		lineRenderer.SetYRange(PrivarenSettings.VoiceLowestMidiValue, PrivarenSettings.VoiceHighestMidiValue);

		MicAnimation();
	}

	public void SetSafeAreaOffset(float _offset)
	{
		safeAreaPositionOffset = _offset;
		if (eventDuration != 0)
			JumpToTime(_offset * eventDuration);
	}
	private void JumpToTime(float _elapsedTime)
	{
		elapsedTime = _elapsedTime;
		// Resetting the flag lets DrawCompleted fire again after a jump.
		drawCompleted = false;
		float normalizedTime = elapsedTime / eventDuration;

		TimeIndicatorRectTransform.anchorMin = new Vector2((float)normalizedTime, 0);
		TimeIndicatorRectTransform.anchorMax = new Vector2((float)normalizedTime, 1);
	}

	private void MicAnimation()
	{
		
		// Grows for 0.8 seconds, shrinks for 0.8 seconds, then starts over, so the icon pulses for
		// as long as the tweens keep running.
		MicrophoneIcon.DOScale(MicGrowScale, MicAnimationTime).OnComplete(()=>{

			MicrophoneIcon.DOScale(MicNormalScale, MicAnimationTime).OnComplete(()=>{
				MicAnimation();
			});


		});

	}
	public void SetDuration(TimeSpan _duration)
	{
		eventDuration = (float)_duration.TotalSeconds;
		// SetDuration and SetSafeAreaOffset each jump once the other value is known, so either
		// call order works.
		if (safeAreaPositionOffset != null)
		{
			JumpToTime(safeAreaPositionOffset.Value * eventDuration);
		}
	}

	public void VideoRewinded(float _rewindPos)
	{
		// The rewind position is not used; the whole line is cleared.
		lineRenderer.Clear();
	}

	public void IgnoreLineBreaks(bool _value)
	{
		lineRenderer.IgnoreLineBreaks = _value;
	}
}
