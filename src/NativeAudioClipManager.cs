/*
 * Loads native audio clips from URLs and keeps them in one static AsyncCache keyed by URL.
 * CreateFromHTTPRequest is the function handed to that cache for fetching a clip. The other
 * methods query or clear the same cache.
 */
using DSP;
using System;
using UnityEngine;
using UniRx;
using Privaren.Networking;

public static class NativeAudioClipManager
{
    private static AsyncCache<string, NativeAudioClip> cache =
        new AsyncCache<string, NativeAudioClip>(CreateFromHTTPRequest, true);

    public static IObservable<NativeAudioClip> Load(string url, IProgress<float> progress = null)
    {
        // Subscribes once with errors swallowed, so the load starts even if the caller never
        // subscribes. The caller then gets a separate Get for the same url.
        cache.Get(url, progress).CatchIgnore().Subscribe();

        return cache.Get(url, progress);
    }

    public static NativeAudioClip GetIfLoaded(string url)
    {
        // A null or empty url returns null without consulting the cache.
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        NativeAudioClip returnValue;
        cache.GetValueIfLoaded(url, out returnValue);
        return returnValue;
    }

    /// <summary>Every clip loaded so far.</summary>
    public static System.Collections.Generic.List<NativeAudioClip> GetAllLoaded()
    {
        return cache.GetAllCached();
    }

    public static void ClearCache()
    {
        cache.Clear();
    }

    private static IObservable<NativeAudioClip> CreateFromHTTPRequest(string url, IProgress<float> progress)
    {
        // Downloads the bytes and decodes them with AudioEngine.Instance.LoadClip, delivering on
        // the main thread. Failures are logged and still passed on to subscribers.
        return HTTP.RequestBytes(new BasicRequest(url, HTTPMethod.Get), progress)
            .Select(r => AudioEngine.Instance.LoadClip(r.Data))
            .ObserveOnMainThread()
            .DoOnError(e => Debug.LogError("Failed to load native audio clip: " + e));
    }
}
