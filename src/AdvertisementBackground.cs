/*
 * Shows an ad's background image and plays its audio clip, then reveals the dismiss button.
 * ShowAdContent starts at once when all assets are downloaded. Otherwise it waits for the icon
 * download with a timeout, and a timeout or error only reveals the dismiss button. The display
 * coroutine runs on the shared CoroutineRunner, so OnDestroy stops it and also disposes the wait
 * and unloads the ad's assets. The object hides itself once the profile has an active premium
 * subscription.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AdvertisementBackground : MonoBehaviour
{
    /// <summary>
    /// In seconds.
    /// </summary>
    protected const int AdDownloadTimeoutTime = 15;

    public Button dismissAdButton;
    public Text continueLessonInTimeLabel;

    public Fader downloadedFader;
    public RawImage downloadedBgTexture;

    protected AdContent currentAdContent;
    protected Coroutine showAdCoroutine;

    protected IDisposable adContentSubscription;
    private RectTransform rectTrans;

    protected void Awake()
    {
        rectTrans = gameObject.GetComponent<RectTransform>();
        dismissAdButton.gameObject.SetActive(false);
        continueLessonInTimeLabel.gameObject.SetActive(false);

        ProfileManager.OnProfileUpdated += HandleOnProfileUpdated;
    }

    protected void OnDestroy()
    {
        ProfileManager.OnProfileUpdated -= HandleOnProfileUpdated;
        Disposable.SafeDispose(ref adContentSubscription);
        if (currentAdContent != null)
        {
            currentAdContent.UnloadAssets();
        }
        if (showAdCoroutine != null && CoroutineRunner.Instance != null)
        {
            CoroutineRunner.Instance.StopCoroutine(showAdCoroutine);
            showAdCoroutine = null;
        }
    }

    public virtual void ShowAdContent(AdContent adContent)
    {
        // While content is set or a download wait is pending, later calls are ignored, so an
        // instance shows at most one ad.
        if (currentAdContent != null || adContentSubscription != null)
        {
            return; //Don't show twice
        }
        if (adContent.HaveAllAssetsBeenDownloaded())
        {
            StartAdCoroutine(adContent);
        }
        else
        {
            //Wait for the ad content to download. If the download takes longer than AdDownloadTimeoutTime then show the dismiss button
            adContentSubscription = adContent.OnIconTextureDownloaded()
                .Timeout(TimeSpan.FromSeconds(AdDownloadTimeoutTime))
                .Subscribe(StartAdCoroutine, OnDownloadError);
        }
    }

    protected void OnDownloadError(Exception e)
    {
        Debug.LogWarningFormat("Failed to download Ad Content: {0}", e.Message);
        if (dismissAdButton != null)
        {
            dismissAdButton.gameObject.SetActive(true);
        }
    }

    protected void StartAdCoroutine(AdContent adContent)
    {
        currentAdContent = adContent;
        // The coroutine belongs to the runner and not to this object, which is why OnDestroy has
        // to stop it.
        showAdCoroutine = CoroutineRunner.Instance.StartCoroutine(ShowAdCoroutine());
    }

    protected virtual IEnumerator ShowAdCoroutine()
    {
        // The coroutine can outlive this object, so a destroyed instance skips all the UI work.
        if (this != null)
        {
            SetBackgroundTexture();

            downloadedFader.Show();
            var downloadedAdContent = currentAdContent.AdAudioClip;

            if (downloadedAdContent != null)
            {
                downloadedAdContent.Play();
                yield return WaitForClipToEnd(downloadedAdContent);
            }

            if (dismissAdButton != null)
            {
                dismissAdButton.gameObject.SetActive(true);
            }
        }
    }

    protected void SetBackgroundTexture()
    {
        downloadedBgTexture.texture = currentAdContent.BgImageTexture;
        if (currentAdContent.BgImageTexture != null)
        {
            // The minimum height is the rect width scaled by the screen's aspect ratio, so the
            // image covers a viewport with the screen's proportions.
            var sizeDelta = GetFullScreenImageSize(currentAdContent.BgImageTexture.width, currentAdContent.BgImageTexture.height, rectTrans.GetWidth(), rectTrans.GetWidth() * Screen.height / Screen.width);
            downloadedBgTexture.rectTransform.sizeDelta = sizeDelta;
        }
        downloadedBgTexture.gameObject.SetActive(currentAdContent.BgImageTexture != null);
    }

    protected IEnumerator WaitForClipToEnd(NativeAudioClip queueItemClip)
    {
        if (continueLessonInTimeLabel != null)
        {
            continueLessonInTimeLabel.gameObject.SetActive(true);
        }
        var remainingTime = queueItemClip.Length - queueItemClip.Position;
        while (remainingTime > TimeSpan.FromMilliseconds(100)) // Start dismissing at 100ms to account for the end-of-file latency
        {
            // Seconds are truncated, for example 7.8 s remaining shows as "0:07".
            continueLessonInTimeLabel.text = string.Format("Continue lesson in 0:{0:D2}", (int)remainingTime.TotalSeconds);
            yield return null;
            // The clip is read again each frame, and if the content no longer has one the wait
            // ends early.
            queueItemClip = currentAdContent.AdAudioClip;
            if (queueItemClip == null)
            {
                break;
            }
            remainingTime = queueItemClip.Length - queueItemClip.Position;
        }

        if (continueLessonInTimeLabel != null)
        {
            continueLessonInTimeLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Scales the image to the full width, or taller if needed, keeping its aspect ratio. For
    /// example, a 1000x500 texture (ratio 2) on width 800 gives height 400. If minHeight is 600,
    /// the height becomes 600 and the width 1200.
    /// </summary>
    public static Vector2 GetFullScreenImageSize(float texWidth, float texHeight, float fullScreenWidth, float minHeight)
    {
        float ratio = texWidth / texHeight;
        float sizeDeltaWidth = fullScreenWidth;
        float setSizeHeight = sizeDeltaWidth / ratio;
        if (setSizeHeight < minHeight)
        {
            //If the expected height is shorter than the viewport, make it higher so that there's no overflowing content
            setSizeHeight = minHeight;
            sizeDeltaWidth = setSizeHeight * ratio;
        }
        return new Vector2(sizeDeltaWidth, setSizeHeight);
    }

    protected void HandleOnProfileUpdated(Profile userProfile)
    {
        // A premium user does not see the ad, so it is hidden.
        if (userProfile.Subscription.IsPremiumActive() && gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }
}
