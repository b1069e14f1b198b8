/*
 * Wraps a Unity VideoPlayer with play and pause buttons, a seek slider, a thin progress bar and a
 * controls area that slides in and out. Setting StreamURL starts preparation. When preparation
 * completes, the duration is cached, the slider range is set in seconds, any seek requested
 * earlier is applied, and OnPrepareCompleted fires. Every LateUpdate copies the playback time into
 * the slider and progress fill without firing slider listeners, and hides the controls after more
 * than 3 seconds without interaction. Tapping the video area toggles the controls, and the
 * progress bar fades out while they are shown.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class UIVideoPlayer : MonoBehaviour
{
	private const float FadeDuration = 0.5f;

	public UnityEvent OnPlaybackEnd;
	public UnityEvent OnPrepareCompleted;

	[SerializeField]
	private VideoPlayer videoPlayer;
	[SerializeField]
	private AspectRatioFitter videoAspectRatioFitter;

	[SerializeField]
	private RectTransform controlsAreaTranform;
	[SerializeField]
	private DOTweenPosition controlsArea;

	[SerializeField]
	private Slider seekSlider;
	[SerializeField]
	private Image progressArea;
	[SerializeField]
	private Image progressFill;

	[SerializeField]
	private Button playButton;
	[SerializeField]
	private Button pauseButton;

	[SerializeField]
	private GameObject loadingGameObject;

	private float elapsedTime;
	private bool controlsVisible;
	/// <summary>
	/// A seek requested before the player was prepared; it is applied and cleared in
	/// VideoPlayerOnPrepareCompleted.
	/// </summary>
	private TimeSpan? savedPlaybackTime;
	private TimeSpan? cachedVideoDuration;

	/// <summary>
	/// Has no listeners; it is swapped into the slider while its value is set from code, so
	/// playback updates are not treated as user seeks.
	/// </summary>
	private readonly Slider.SliderEvent emptyEvent = new Slider.SliderEvent();

	#region Public properties

	public float AspectRatio
	{
		get { return videoAspectRatioFitter.aspectRatio; }
		set { videoAspectRatioFitter.aspectRatio = value; }
	}

	public string StreamURL
	{
		get { return videoPlayer.url; }
		set
		{
			// Cleared so VideoDuration reads zero until the new clip finishes preparing.
			cachedVideoDuration = null;

			videoPlayer.source = VideoSource.Url;
			videoPlayer.url = value;
			videoPlayer.Prepare();
		}
	}

	public bool HideControlsDisabled { get; set; }

	public bool ControlsDisabled { get; set; }

	public TimeSpan CurrentPlaybackTime
	{
		get { return TimeSpan.FromSeconds(videoPlayer.time); }
		set
		{
			// Time cannot be set before preparation, so the request is kept and applied once
			// prepareCompleted fires; when canSetTime is false the request is dropped.
			if (!videoPlayer.isPrepared)
			{
				savedPlaybackTime = value;
				return;
			}

			if (videoPlayer.canSetTime)
			{
				videoPlayer.time = value.ToSeconds();
			}
		}
	}

	public TimeSpan VideoDuration
	{
		get { return cachedVideoDuration.HasValue ? cachedVideoDuration.Value : TimeSpan.Zero; }
	}

	public bool IsPlaying { get { return videoPlayer.isPlaying; } }

	#endregion

	#region Unity Callbacks

	private void Awake()
	{
		UpdateElementsVisibility();

		videoPlayer.prepareCompleted += VideoPlayerOnPrepareCompleted;
		videoPlayer.started += VideoPlayerOnStarted;
		videoPlayer.seekCompleted += VideoPlayerOnSeekCompleted;
		videoPlayer.loopPointReached += VideoPlayerOnLoopPointReached;

		// Hack to fix positions
		controlsArea.PlayReverse();
	}

	private void OnEnable()
	{
		if (videoPlayer.url != null && !videoPlayer.isPrepared)
		{
			videoPlayer.Prepare();
		}
	}

	private void LateUpdate()
	{
		UpdateSliderValueSilently();
		if (controlsVisible)
		{
			elapsedTime += Time.deltaTime;
			// Interactions reset elapsedTime to 0, and it only grows while controls are visible;
			// at 60 fps they hide on about the 181st frame after the last touch.
			if (elapsedTime > 3 && !HideControlsDisabled)
			{
				HideControls();
			}
		}
	}

	private void OnDestroy()
	{
		videoPlayer.prepareCompleted -= VideoPlayerOnPrepareCompleted;
		videoPlayer.started -= VideoPlayerOnStarted;
		videoPlayer.seekCompleted -= VideoPlayerOnSeekCompleted;
		videoPlayer.loopPointReached -= VideoPlayerOnLoopPointReached;
	}

	#endregion

	#region Event Callbacks

	public void OnVideoAreaPressed()
	{
		if (ControlsDisabled)
		{
			return;
		}

		// Resets the auto-hide timer whether this tap shows or hides the controls.
		elapsedTime = 0;

		if (controlsVisible)
		{
			if (!HideControlsDisabled)
			{
				HideControls();
			}

			return;
		}

		// HideControls fades these back to full opacity.
		progressFill.CrossFadeAlpha(0, FadeDuration, false);
		progressArea.CrossFadeAlpha(0, FadeDuration, false);

		controlsArea.gameObject.SetActive(true);
		controlsArea.Play();
		controlsVisible = true;
	}

	public void OnPlayButtonPressed()
	{
		videoPlayer.Play();
		elapsedTime = 0;

		UpdateElementsVisibility();
	}

	public void OnPauseButtonPressed()
	{
		videoPlayer.Pause();
		elapsedTime = 0;

		UpdateElementsVisibility();
	}

	public void OnSeekSliderValueChanged()
	{
		elapsedTime = 0;

		if (videoPlayer.canSetTime)
		{
			videoPlayer.time = seekSlider.value;
		}
	}

	public void OnControlsHidden()
	{
		// Runs whenever the controls tween ends; the object is deactivated only after the hide
		// (reverse) tween, so finishing the show tween leaves the controls active.
		if (controlsArea.Direction == DOTweenPosition.PlayDirection.Reverse)
		{
			controlsArea.gameObject.SetActive(false);
		}
	}

	#endregion

	#region Private Methods

	private void HideControls()
	{
		controlsVisible = false;
		progressFill.CrossFadeAlpha(1, FadeDuration, false);
		progressArea.CrossFadeAlpha(1, FadeDuration, false);

		controlsArea.PlayReverse();
	}

	private void UpdateElementsVisibility()
	{
		if (videoPlayer == null)
		{
			return;
		}

		if (playButton != null)
		{
			playButton.gameObject.SetActive(!videoPlayer.isPlaying);
		}

		if (pauseButton != null)
		{
			pauseButton.gameObject.SetActive(videoPlayer.isPlaying);
		}

		if (loadingGameObject != null)
		{
			loadingGameObject.SetActive(!videoPlayer.isPrepared);
		}
	}

	private void UpdateSliderValueSilently()
	{
		var prevEvent = seekSlider.onValueChanged;
		seekSlider.onValueChanged = emptyEvent;
		seekSlider.value = (float)videoPlayer.time;
		seekSlider.onValueChanged = prevEvent;
		// Fill is the elapsed fraction of the duration, e.g. 15 s into a 60 s clip gives 0.25.
		progressFill.fillAmount = (float)videoPlayer.time / seekSlider.maxValue;
	}

	#endregion

	#region Video actions

	private void VideoPlayerOnPrepareCompleted(VideoPlayer source)
	{
		// Duration is frameCount / frameRate, e.g. 1800 frames at 30 fps gives 60 s, the same
		// value used for the slider maximum, so slider values are seconds like videoPlayer.time.
		cachedVideoDuration = TimeSpan.FromSeconds((float)videoPlayer.frameCount / videoPlayer.frameRate);

		seekSlider.minValue = 0;
		seekSlider.maxValue = (float)source.frameCount / source.frameRate;

		if (savedPlaybackTime != null)
		{
			// The player is now prepared, so the property setter seeks directly instead of storing
			// the value again.
			CurrentPlaybackTime = savedPlaybackTime.Value;
			savedPlaybackTime = null;
		}

		UpdateElementsVisibility();
		UpdateSliderValueSilently();

		if (OnPrepareCompleted != null)
		{
			OnPrepareCompleted.Invoke();
		}
	}

	private void VideoPlayerOnStarted(VideoPlayer source)
	{
		UpdateElementsVisibility();
		UpdateSliderValueSilently();
	}

	private void VideoPlayerOnSeekCompleted(VideoPlayer source)
	{
		UpdateElementsVisibility();
		UpdateSliderValueSilently();
	}

	private void VideoPlayerOnLoopPointReached(VideoPlayer source)
	{
		if (OnPlaybackEnd != null)
		{
			OnPlaybackEnd.Invoke();
		}
	}
	
	#endregion
}
