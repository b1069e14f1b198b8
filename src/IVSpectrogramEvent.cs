/*
 * Shows a spectrogram widget beside the interactive video during a recording window. ExecuteEvent
 * slides the video player's left edge to half the content width, snapshots and reshapes the widget
 * area, then creates the spectrogram and fades it in. ClearEvent fades the spectrogram out before
 * deinitializing and destroying it, but restores the widget area at once. Each Update runs a
 * microphone countdown before the drawing window opens and redraws the spectrogram only inside
 * that window.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class IVSpectrogramEvent : InteractiveVideoMenuPage.IInteractiveEvent
{
	const float AnimationDuration = 0.5f;
	const float MicrophonePopSizeChange = 1f;
	const float WidgetWidthTweenDuration = 0.25f;
	const float SpectrogramMoveDuration = 0.75f;
	/// <summary>
	/// Seconds before DrawingTimeRange.Start during which the microphone countdown is shown.
	/// </summary>
	const double DisplayMicrophoneLeadTime = 3;
	const float MicrophoneIconScale = 1f;
	const float MoveDuration = 1f;

	public TimeSpan SweepDuration;

	//Timeline
	public TimeRange DrawingTimeRange { get; set; }
	public TimeRange ActiveTimeRange { get; set; }
	//Loop
	public System.TimeSpan LoopStart { get; set; }
	public System.TimeSpan LoopDuration { get; set; }
	public bool HasLoop { get; set; }

	InteractiveVideoSpectrogram _spectrogram;

	RectTransform _microphoneIconTransform;

	/// <summary>
	/// Records only anchorMax, sizeDelta and anchoredPosition, so Apply restores those three and
	/// leaves anchorMin and pivot untouched.
	/// </summary>
	struct WidgetSnapShot
	{
		public WidgetSnapShot(RectTransform widgetRectTransform)
		{
			anchorMax = widgetRectTransform.anchorMax;
			sizeDelta = widgetRectTransform.sizeDelta;
			anchoredPosition = widgetRectTransform.anchoredPosition;
		}
		public void Apply (RectTransform widgetRectTransform)
		{
			widgetRectTransform.anchorMax = anchorMax;
			widgetRectTransform.sizeDelta = sizeDelta;
			widgetRectTransform.anchoredPosition = anchoredPosition;
		}

		Vector2 anchorMax;
		Vector2 sizeDelta;
		Vector2 anchoredPosition;
	}

	WidgetSnapShot _originalWidgetSnapShot;
	Vector3 _tempScaleVector3 = new Vector3(1f, 1f, 1f);

	public void ExecuteEvent(InteractiveVideoMenuPage menuPage)
	{
		//Move container under spectrogram
		if (menuPage.Content == null || menuPage.SpectrogramPrefab == null)
		{
			return;
		}

		// Half the content width becomes the player's left offset; content 1920 wide moves the
		// player's left edge to 960.
		var contentRT = menuPage.Content.transform as RectTransform;
		float contentWidth = contentRT.rect.width;
		var moveWidth = contentWidth / 2;

		MoywidgetContainer(menuPage, moveWidth, null);

		var widgetArea = menuPage.WidgetArea;

		//Save state of widget to snap shot for recover for reuse
		_originalWidgetSnapShot = new WidgetSnapShot(widgetArea);

		//Prepare widget area for spectrogram
		widgetArea.anchorMax = new Vector2(.5f, 1f);
		// Together with anchorMax (.5, 1), zero size and position stretch the area's right and top
		// edges to its anchors.
		widgetArea.sizeDelta = Vector2.zero;
		widgetArea.anchoredPosition = Vector2.zero;

		widgetArea.gameObject.SetActive(true);

		//Instantiate spectrogram
		_spectrogram = InstantiateExtensions.InstantiateAndPrepare<InteractiveVideoSpectrogram>(widgetArea, menuPage.SpectrogramPrefab);
		if (_spectrogram != null)
		{
			// The spectrogram starts transparent and fades in; the cached icon transform is what
			// UpdateMicIconState scales.
			_spectrogram.Initialize(menuPage.Wel, (float)SweepDuration.TotalSeconds);
			_spectrogram.MainCanvasGroup.alpha = 0;
			_spectrogram.MainCanvasGroup.DOFade(1,AnimationDuration);
			_microphoneIconTransform = _spectrogram.MicrophoneIconImage.rectTransform;
		}
	}

	public void ClearEvent(InteractiveVideoMenuPage menuPage)
	{
		//Move spectrogram out and remove the instance
		if (_spectrogram != null)
		{
			// Alpha is forced to 1 so the fade-out runs its full length. Only after the fade ends
			// does the player slide back and the instance get destroyed.
			_spectrogram.MainCanvasGroup.alpha = 1;
			var alphaAnimation =_spectrogram.MainCanvasGroup.DOFade(0, AnimationDuration);
			alphaAnimation.OnComplete( ()=>
			{
				_spectrogram.DeInitialize();
				MoywidgetContainer(menuPage, 0, null);
				UnityEngine.GameObject.Destroy(_spectrogram.gameObject);
			});
		}

		//Recover widget area to original state
		var widgetArea = menuPage.WidgetArea;
		// This runs immediately, while the fade-out above is still running.
		_originalWidgetSnapShot.Apply(widgetArea);
		widgetArea.gameObject.SetActive(false);
	}
	
	public void Update(System.TimeSpan playheadPosition, InteractiveVideoMenuPage menuPage)
	{
		UpdateMicIconState(playheadPosition);

		FrameUpdate(playheadPosition);
	}
	
	public void CancelEvent(InteractiveVideoMenuPage menuPage)
	{
		//Nothing being done here for this widget type. Just let it be destroyed.
	}

	public void UpdateSeekPosition(System.TimeSpan playheadPosition)
	{
	}

	void FrameUpdate(System.TimeSpan playheadPosition)
	{
		if (_spectrogram == null)
		{
			return;
		}

		// Both bounds are exclusive, so nothing is drawn on a frame exactly at the start or end.
		bool shouldDraw = ((DrawingTimeRange.Start) < playheadPosition && playheadPosition < DrawingTimeRange.End);

		if (shouldDraw)
		{
			_spectrogram.UpdateUI();
		}
	}
	
	void MoywidgetContainer (InteractiveVideoMenuPage menuPage, float moveHorzPosition, Action completionCallback)
	{
		var container = menuPage.UIVideoPlayer.transform as RectTransform;

		if (container == null)
		{
			return;
		}

		var videoPlayerMoveAnimation = DOTween.To(() => container.offsetMin, x => container.offsetMin = x, new Vector2(moveHorzPosition, container.offsetMin.y), MoveDuration);
		videoPlayerMoveAnimation.OnComplete(() =>
		{
			if (completionCallback != null)
			{
				completionCallback();
			}
		});
	}

	void UpdateMicIconState(System.TimeSpan playheadPosition)
	{
		if (_spectrogram == null || _spectrogram.MicrophoneIndicator == null || _spectrogram.MicrophoneTimerLabel == null || _spectrogram.MicrophoneIconImage == null)
		{
			return;
		}
		
		//Indicator should be visible if we're in the 3 second window before the record start time
		var timeToStartRecording = DrawingTimeRange.Start - playheadPosition;
		// Start at 10s and playhead at 8.25s leave 1.75s, inside the 3s lead, so the indicator
		// shows. At 10s or later, or more than 3s early, it hides.
		var isIndicatorActive = timeToStartRecording.TotalSeconds > 0 && timeToStartRecording.TotalSeconds <= DisplayMicrophoneLeadTime;
		_spectrogram.MicrophoneIndicator.SetActive(isIndicatorActive);

		if (isIndicatorActive == true)
		{
			//Timer
			_spectrogram.MicrophoneTimerLabel.text = string.Format("{0}:{1}", timeToStartRecording.Seconds, timeToStartRecording.Milliseconds);

			//Pop
			var microphonePositioningFraction = timeToStartRecording.Milliseconds / 1000f;
			var microphonePopDelta = MicrophonePopSizeChange * microphonePositioningFraction;
			float scaleFactor = MicrophoneIconScale + microphonePopDelta;
			// z keeps the 1 from the field initializer.
			_tempScaleVector3.x = scaleFactor;
			_tempScaleVector3.y = scaleFactor;
			_microphoneIconTransform.localScale = _tempScaleVector3;
		}
	}
}
