/*
 * Wraps a Unity VideoPlayer with on-screen controls, a seek slider, a thin progress bar, a loading
 * indicator and an optional fade-in. Setting StreamURL prepares the video, and a seek time set
 * before preparation is held until then. When preparation completes, the slider range and duration
 * are taken from the frame count and rate, the saved seek is applied and playback may start. Each
 * frame the slider follows the playback time, and visible controls hide themselves after three
 * seconds without input.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public class UIVideoPlayer : MonoBehaviour {
  private const float FadeDuration = 0.5f;
  private const float FadeVideoDuration = 2;
  [SerializeField]
  private VideoPlayer videoPlayer;
  [SerializeField]
  private RawImage rawImage;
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
  [SerializeField]
  private Image fader;
  public UnityEvent OnPlaybackEnd;
  public UnityEvent OnPrepareCompleted;
  public UnityEvent OnSeekUpdate;
  /// <summary>
  /// Swapped in while the slider value is set from code, so that setting it doesn't fire the
  /// slider's own listeners.
  /// </summary>
  private readonly Slider.SliderEvent emptyEvent = new Slider.SliderEvent();
  /// <summary>
  /// Seconds since the controls were shown or last used; LateUpdate hides them once this passes 3.
  /// </summary>
  private float elapsedTime;
  private bool controlsVisible;
  /// <summary>
  /// Makes the fade-in run only on the first preparation, not on later URL changes.
  /// </summary>
  private bool fadeOnStart = true;
  /// <summary>
  /// A seek request made before the player is prepared; it is applied and cleared in
  /// VideoPlayerOnPrepareCompleted.
  /// </summary>
  private TimeSpan? savedPlaybackTime;
  private TimeSpan? cachedVideoDuration;

  public float AspectRatio {
    get { return videoAspectRatioFitter.aspectRatio; }
    set { videoAspectRatioFitter.aspectRatio = value; }
  }

  public string StreamURL {
    get { return videoPlayer.url; }
    // The old duration is cleared first, so VideoDuration reads zero until the new video is
    // prepared.
    set {
      cachedVideoDuration = null;
      videoPlayer.source = VideoSource.Url;
      videoPlayer.url = value;
      videoPlayer.Prepare();
    }
  }

  public bool HideControlsDisabled { get; set; }
  public bool ControlsDisabled { get; set; }
  public bool PlayOnPrepare { get; set; }

	public TimeSpan CurrentPlaybackTime {
		get { return TimeSpan.FromSeconds(videoPlayer.time); }
		set
		{
			if (!videoPlayer.isPrepared)
			{
				savedPlaybackTime = value;
			}
			else
			{
				if (videoPlayer.canSetTime)
				{
					videoPlayer.time = value.ToSeconds();
				}
			}
		}
	}

	public TimeSpan VideoDuration {
    get { return cachedVideoDuration ?? TimeSpan.Zero; }
  }

  public bool IsPlaying {
    get { return videoPlayer.isPlaying; }
  }

  private void Awake() {
    UpdateElementsVisibility();

    videoPlayer.prepareCompleted += VideoPlayerOnPrepareCompleted;
    videoPlayer.started += VideoPlayerOnStarted;
    videoPlayer.seekCompleted += VideoPlayerOnSeekCompleted;
    videoPlayer.loopPointReached += VideoPlayerOnLoopPointReached;

    // Runs the controls tween backwards so the page starts with its controls hidden.
    controlsArea.PlayReverse();
    PlayOnPrepare = true;
    if (videoPlayer.canSetSkipOnDrop) {
      videoPlayer.skipOnDrop = false;
    }
  }

  /// <summary>
  /// Preparation is started again when the object is re-enabled and a URL is set but not yet
  /// prepared.
  /// </summary>
  private void OnEnable() {
    if (videoPlayer.url != null && ! videoPlayer.isPrepared) {
      videoPlayer.Prepare();
    }
  }

  private void LateUpdate() {
    UpdateSliderValueSilently();

    if (controlsVisible) {
      elapsedTime += Time.deltaTime;
      if (elapsedTime > 3 && ! HideControlsDisabled) {
        HideControls();
      }
    }
  }

  private void OnDestroy() {
    videoPlayer.prepareCompleted -= VideoPlayerOnPrepareCompleted;
    videoPlayer.started -= VideoPlayerOnStarted;
    videoPlayer.seekCompleted -= VideoPlayerOnSeekCompleted;
    videoPlayer.loopPointReached -= VideoPlayerOnLoopPointReached;
  }

  public void OnVideoAreaPressed() {
    if (ControlsDisabled) {
      return;
    }

    elapsedTime = 0;
    if (controlsVisible) {
      if (!HideControlsDisabled) {
        HideControls();
      }
    } else {
      // The thin progress bar fades out while the full controls are shown, and HideControls fades
      // it back in.
      progressFill.CrossFadeAlpha(0, FadeDuration, false);
      progressArea.CrossFadeAlpha(0, FadeDuration, false);

      controlsArea.gameObject.SetActive(true);
      controlsArea.Play();
      controlsVisible = true;
    }
  }

  public void OnPlayButtonPressed() {
    videoPlayer.Play();
    elapsedTime = 0;
    UpdateElementsVisibility();
    if (OnSeekUpdate != null)
      OnSeekUpdate.Invoke();
  }

  public void OnPauseButtonPressed() {
    videoPlayer.Pause();
    elapsedTime = 0;
    UpdateElementsVisibility();
  }

  /// <summary>
  /// Any seek attempt resets the auto-hide timer, but only once the player is prepared.
  /// </summary>
  public void OnSeekSliderValueChanged() {
    if (!videoPlayer.isPrepared)
      return;

    elapsedTime = 0;
    if (!videoPlayer.canSetTime)
      return;

    videoPlayer.time = seekSlider.value;
  }

  public void OnControlsHidden() {
    // Only a finished reverse run, that is hiding, deactivates the controls; a finished forward
    // run leaves them active.
    if (controlsArea.Direction == DOTweenPosition.PlayDirection.Reverse) {
      controlsArea.gameObject.SetActive(false);
    }
  }

  private void HideControls() {
    controlsVisible = false;
    progressFill.CrossFadeAlpha(1, FadeDuration, false);
    progressArea.CrossFadeAlpha(1, FadeDuration, false);
    controlsArea.PlayReverse();
  }

  private void UpdateElementsVisibility() {
    if (videoPlayer == null)
      return;

    if (playButton != null)
      playButton.gameObject.SetActive(!videoPlayer.isPlaying);
    if (pauseButton != null)
      pauseButton.gameObject.SetActive(videoPlayer.isPlaying);
    if (loadingGameObject != null)
      loadingGameObject.SetActive(!videoPlayer.isPrepared);
  }

  private void UpdateSliderValueSilently() {
    Slider.SliderEvent cachedEvent = seekSlider.onValueChanged;
    seekSlider.onValueChanged = emptyEvent;
    // Without the swap above, this assignment would raise onValueChanged on every frame.
    seekSlider.value = (float)videoPlayer.time;
    seekSlider.onValueChanged = cachedEvent;
    // With 15 seconds played and a slider maximum of 60, the bar is filled to 0.25.
    progressFill.fillAmount = (float)videoPlayer.time / seekSlider.maxValue;
  }

  private void VideoPlayerOnPrepareCompleted(VideoPlayer vp) {
    // Duration is frames divided by frame rate: 300 frames at 30 fps gives 10 seconds, which is
    // also the slider's maximum.
    cachedVideoDuration = TimeSpan.FromSeconds(videoPlayer.frameCount / videoPlayer.frameRate);
    seekSlider.minValue = 0;
    seekSlider.maxValue = (float)vp.frameCount / vp.frameRate;

    if (savedPlaybackTime != null) {
      // The player is prepared at this point, so the setter seeks straight away, if the player
      // allows it.
      CurrentPlaybackTime = savedPlaybackTime.Value;
      savedPlaybackTime = null;
    }

    UpdateElementsVisibility();
    UpdateSliderValueSilently();
    // Starting playback through the button handler also refreshes the buttons and raises
    // OnSeekUpdate.
    if (PlayOnPrepare) {
      OnPlayButtonPressed();
    }

    if (OnPrepareCompleted != null) {
      OnPrepareCompleted.Invoke();
    }

    if (fadeOnStart) {
      fadeOnStart = false;
      rawImage.enabled = true;
      rawImage.DOFade(1, FadeVideoDuration);
      if (fader != null) {
        // The fader starts fading FadeDuration seconds after the video image starts fading in; the
        // method is called by its name.
        Invoke("FadeInVideo", FadeDuration);
      }
    }
  }

  private void FadeInVideo() {
    // The fader object is switched off only once its fade to transparent has finished.
    fader.DOFade(0, FadeVideoDuration).OnComplete(() => { fader.gameObject.SetActive(false); });
  }

  private void VideoPlayerOnStarted(VideoPlayer vp) {
    UpdateElementsVisibility();
    UpdateSliderValueSilently();
  }

  private void VideoPlayerOnSeekCompleted(VideoPlayer vp) {
    UpdateElementsVisibility();
    UpdateSliderValueSilently();
  }

  /// <summary>
  /// Raised when the player reaches the end of the video.
  /// </summary>
  private void VideoPlayerOnLoopPointReached(VideoPlayer vp) {
    if (OnPlaybackEnd != null) {
      OnPlaybackEnd.Invoke();
    }
  }
}
