/*
 * Shows the details of one video and lets the user pick a start time for it. Initialize fills in
 * the name, thumbnail and time controls, then opens the page. Previewing streams the video in an
 * overlay, and while that overlay is active, Update copies the player's playback position into
 * videoStartInSeconds each frame. Choosing the video passes that last copied time to the callback
 * and closes the page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoDetailsMenuPage : AnimatedMenuPage<VideoDetailsMenuPage>
{
    #region DrasarenSerialized

    [Header("Overlay Components")]
    [SerializeField] GameObject overlayVideoComponent = null;
    [SerializeField] UIVideoPlayer overlayVideoPreview = null;

    [SerializeField] Image videoThumbnail = null;
    [SerializeField] Text videoName = null;
    [SerializeField] Text videoTime = null;
    [SerializeField] GameObject timeConfigurationArea = null;
    [SerializeField] Sprite defaultImage = null;

    #endregion

    /// <summary>
    /// SetVideoStartTime resets this to zero. ChooseVideo passes on whatever Update last read, or
    /// zero if no preview ran.
    /// </summary>
    float videoStartInSeconds = 0.0f;
    string videoUrl = null;
    Action<float> onVideoChosenCallback;

    public static void Show(VideoItemHolder videoItem, Image coverImage, bool showTimeControls, Action<float> onVideoChosen)
    {
        MenuPage<VideoDetailsMenuPage>.CreateInstance();
        MenuPage<VideoDetailsMenuPage>.Instance.Initialize(videoItem, coverImage, showTimeControls, onVideoChosen);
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
            videoStartInSeconds = overlayVideoPreview.CurrentPlaybackTime.ToSeconds();
            // Shown with two decimals, e.g. 3.5 seconds reads 3.50 secs.
            videoTime.text = string.Format("{0:0.00} secs", videoStartInSeconds);
        }
    }

    void Initialize(VideoItemHolder videoItem, Image coverImage, bool showTimeControls, Action<float> onVideoChosen)
    {
        onVideoChosenCallback = onVideoChosen;
        videoName.text = videoItem.Name;
        videoUrl = videoItem.Url;
        // A missing cover image falls back to defaultImage.
        videoThumbnail.sprite = coverImage == null ? defaultImage : coverImage.sprite;
        timeConfigurationArea.SetActive(showTimeControls);
        
        gameObject.SetActive(true);
        Open();
    }

    public void SetVideoStartTime(bool preview)
    {
        videoStartInSeconds = 0.0f;
        videoTime.text = string.Format("{0:0.00} secs", videoStartInSeconds);
        if (preview)
        {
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
        if (onVideoChosenCallback != null)
        {
            onVideoChosenCallback(videoStartInSeconds);
        }
        CloseVideoDetails();
    }
    
}
