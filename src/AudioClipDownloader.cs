/*
 * Downloads an audio clip from a URL through a WWWDownloader component on the same GameObject, and
 * turns the result into a NativeAudioClip via AudioEngine. Awake adds the downloader if none is
 * set and subscribes to its finish and timeout events, and OnDestroy removes those subscriptions.
 * Each download coroutine first disposes any pending request and releases the previous clip, then
 * starts the fetch. The finish handler loads the clip into Clip and raises OnAudioClipDownloaded,
 * and both handlers dispose the request afterwards.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class AudioClipDownloader : MonoBehaviour
{
    public NativeAudioClip Clip { get; private set; }
    public string ClipUrl { get; private set; }
    public delegate void AudioClipDownloadedHandler<T>(T clip);

    public WWWDownloader WwwDownloader { get; private set; }
    

    /// <summary>
    /// Raised only by the finish handler after an error-free download, with the clip just loaded;
    /// not raised for a cancelled or failed download.
    /// </summary>
    public event AudioClipDownloadedHandler<NativeAudioClip> OnAudioClipDownloaded;

    void Awake()
    {


        if (WwwDownloader == null)
        {
            WwwDownloader = gameObject.AddComponent<WWWDownloader>();
        }

        // These subscriptions last for the component's lifetime and are undone in OnDestroy.
        WwwDownloader.OnWWWDownloadFinished += HandleOnWWWDownloadFinished;
        WwwDownloader.OnWWWDownloadTimeout += HandleOnWWWDownloadTimeout;

    }

    void OnDestroy()
    {
        WwwDownloader.OnWWWDownloadFinished -= HandleOnWWWDownloadFinished;
        WwwDownloader.OnWWWDownloadTimeout -= HandleOnWWWDownloadTimeout;
    }

    private void HandleOnWWWDownloadTimeout(UnityEngine.WWW wwwObject)
    {
        WwwDownloader.DisposeDownloadWWW();
    }

    private void HandleOnWWWDownloadFinished(UnityEngine.WWW wwwObject)
    {
        // A null request counts as a cancelled download, and the handler returns before disposing
        // anything.
        if (wwwObject == null)
        {
            Debug.Log("Downloading audio clip from URL " + ClipUrl + " cancelled.");
            return;
        }

        if (wwwObject.error == null)
        {
            Debug.Log("Finished downloading audio clip from URL " + ClipUrl);
            
            
            // Clip is assigned before subscribers run, so they can also read it through the
            // property.
            Clip = AudioEngine.Instance.LoadClip(wwwObject);
            if (OnAudioClipDownloaded != null)
            {
                OnAudioClipDownloaded(Clip);
            }
        }
        else
        {
            Debug.LogWarning("Could not download audio clip from URL " + ClipUrl + ", error: " + wwwObject.error);
        }

        WwwDownloader.DisposeDownloadWWW();
    }

    /// <summary>
    /// 터치 게임용입니다.
    /// </summary>
    public IEnumerator DownloadAudioClipFromURL(string url, float timeOut)
    {
        WwwDownloader.DisposeDownloadWWW();
        ClipUrl = url;
        yield return StartCoroutine(DestroyDownloadedAudio());
        // Not yielded, so the caller resumes once the old clip is released, before the download
        // finishes.
        StartCoroutine(WwwDownloader.DownloadFromURL(url, timeOut));
    }

    /// <summary>
    /// 미니게임용입니다.
    /// </summary>
    public IEnumerator DownloadAudioClipFromURLForMiniGame(string url, float timeOut)
    {
        WwwDownloader.DisposeDownloadWWW();
        ClipUrl = url;
        yield return StartCoroutine(DestroyDownloadedAudio());
        // Yielded, so the caller waits until the download coroutine ends.
        yield return StartCoroutine(WwwDownloader.DownloadFromURL(url, timeOut));
    }

    /// <summary>
    /// Download된 Audio file을 제거합니다.
    /// </summary>
    IEnumerator DestroyDownloadedAudio()
    {
        if (Clip != null)
        {
            // For Question_Quiz, the clip is only dropped from Clip and is not disposed before
            // unused assets are unloaded.
            if(MiniGameMain.gameType != MiniGame.Content.Question_Quiz)
            {
                Clip.Dispose();
            }
            
            Clip = null;
            yield return Resources.UnloadUnusedAssets();
        }
    }




}
