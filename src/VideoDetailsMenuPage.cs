/*
 * Shows a details page for one video and lets the user pick a start time for it. Show builds the
 * page and hands the video data to Initialize; SetVideoStartTime resets the time and can start a
 * preview in an overlay. While the overlay is active, Update copies the preview's playback time
 * into the page each frame. ChooseVideo passes the last copied time to the caller's callback, then
 * closes the page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoDetailsMenuPage : AnimatedMenuPage<VideoDetailsMenuPage>
{
  [SerializeField]
  [Header("Overlay Components")]
  private GameObject overlayVideoComponent;
  [SerializeField]
  private UIVideoPlayer overlayVideoPreview;
  [SerializeField]
  private Image videoThumbnail;
  [SerializeField]
  private Text videoName;
  [SerializeField]
  private Text videoTime;
  [SerializeField]
  private GameObject timeConfigurationArea;
  [SerializeField]
  private Sprite defaultImage;
  /// <summary>
  /// Last start time shown to the user; reset to zero by SetVideoStartTime and otherwise set from
  /// the preview in Update.
  /// </summary>
  private TimeSpan videoStartInSeconds;
  private string videoUrl;
  private Action<TimeSpan> onVideoChosenCallback;

  public static void Show(VideoDataDetails videoData, Image thumbnail, bool showTimeConfiguration,
    Action<TimeSpan> onVideoChosen)
  {
    MenuPage<VideoDetailsMenuPage>.CreateInstance().Initialize(videoData, thumbnail, showTimeConfiguration, onVideoChosen);
  }

  public void Hide()
  {
    Close();
  }

  protected override void Update()
  {
    base.Update();
    if (overlayVideoComponent.activeSelf)
    {
      // Tracks the preview continuously, so whatever frame is playing when ChooseVideo runs
      // becomes the chosen start time.
      videoStartInSeconds = overlayVideoPreview.CurrentPlaybackTime;
      videoTime.text = $"{videoStartInSeconds.TotalSeconds:0.00} secs";
    }
  }

  private void Initialize(VideoDataDetails videoData, Image thumbnail, bool showTimeConfiguration,
    Action<TimeSpan> onVideoChosen)
  {
    onVideoChosenCallback = onVideoChosen;
    videoName.text = videoData.Name;
    videoUrl = videoData.Url;
    // A missing thumbnail falls back to defaultImage.
    videoThumbnail.sprite = thumbnail == null ? defaultImage : thumbnail.sprite;
    timeConfigurationArea.SetActive(showTimeConfiguration);
    gameObject.SetActive(true);
    Open();
  }

  public void SetVideoStartTime(bool playPreview)
  {
    videoStartInSeconds = TimeSpan.Zero;
    videoTime.text = $"{videoStartInSeconds.TotalSeconds:0.00} secs";
    if (playPreview)
    {
      // The URL is set before the overlay is activated and play is pressed, so the preview starts
      // on this page's video.
      overlayVideoPreview.StreamURL = videoUrl;
      overlayVideoComponent.SetActive(true);
      overlayVideoPreview.OnPlayButtonPressed();
    }
  }

  public void CloseVideoDetails()
  {
    Close();
  }

  public void ChooseVideo()
  {
    // A null callback is allowed; the page still closes.
    if (onVideoChosenCallback != null)
    {
      onVideoChosenCallback(videoStartInSeconds);
    }

    CloseVideoDetails();
  }
}
