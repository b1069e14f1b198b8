using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

using UnityEngine;

using BestHTTP;


public class TextureDownloader : MonoBehaviour
{
    private bool destroyWwwDownloader = false;

    public delegate void OnTextureDownloadedHandler<T>(T texture);
    public event OnTextureDownloadedHandler<Texture> OnTextureDownloaded;

    public Texture2D DownloadedTexture
    {
        get;
        private set;
    }

    public string Url
    {
        get;
        private set;
    }

    public WWWDownloader WwwDownloader
    {
        get;
        private set;
    }

	void Awake()
    {
        if (WwwDownloader == null)
        {
            WwwDownloader = gameObject.AddComponent<WWWDownloader>();
            destroyWwwDownloader = true;
        }
        WwwDownloader.OnWWWDownloadFinished += HandleOnWWWDownloadFinished;
        WwwDownloader.OnWWWDownloadTimeout += HandleOnWWWDownloadTimeout;
    }

    void OnDestroy()
    {
        WwwDownloader.OnWWWDownloadFinished -= HandleOnWWWDownloadFinished;
        WwwDownloader.OnWWWDownloadTimeout -= HandleOnWWWDownloadTimeout;
        // The downloader is destroyed only if this component added it.
        if (destroyWwwDownloader)
        {
            GameObject.Destroy(WwwDownloader);
        }
    }

    void HandleOnWWWDownloadTimeout(WWW www)
    {
        WwwDownloader.DisposeDownloadWWW();
    }

    void HandleOnWWWDownloadFinished(WWW www)
    {
        if (www == null)
        {
            Debug.Log("Downloading texture from URL " + Url + " cancelled.");
            return;
        }

        if (www.error == null)
        {
            DownloadedTexture = www.texture;

            if (OnTextureDownloaded != null)
            {
                OnTextureDownloaded(DownloadedTexture);
            }
        }
        else
        {
            Debug.LogWarning("Could not download texture from URL " + Url + ", error: " + www.error);
        }

        WwwDownloader.DisposeDownloadWWW();
    }

    public IEnumerator DownloadTextureFromURL(string url, float timeout)
    {
        WwwDownloader.DisposeDownloadWWW();

        Url = url;
        yield return StartCoroutine(DestroyDownloadedAudio());
        // The download is started but not awaited, so this coroutine ends before the texture
        // arrives; the mini-game variant below waits for it.
        StartCoroutine(WwwDownloader.DownloadFromURL(url, timeout));
    }

    public IEnumerator DownloadTextureFromURLForMiniGame(string url, float timeout)
    {
        WwwDownloader.DisposeDownloadWWW();

        Url = url;
        yield return StartCoroutine(DestroyDownloadedAudio());
        yield return StartCoroutine(WwwDownloader.DownloadFromURL(url, timeout));
    }

    
    IEnumerator DestroyDownloadedAudio()
    {
        if ( DownloadedTexture != null )
        {
            // For Question_Quiz games the texture object is not destroyed, but the reference is
            // still dropped. Unused assets are then unloaded, and the coroutine waits for that to
            // complete.
            if (MiniGameMain.gameType != MiniGame.Content.Question_Quiz)
            {
                Destroy(DownloadedTexture);
            }
            DownloadedTexture = null;
            yield return Resources.UnloadUnusedAssets();
        }
    }

}
