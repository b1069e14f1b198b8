/*
 * Downloads audio over HTTP, decodes the bytes into native clips on the main thread and keeps them
 * in a shared cache keyed by URL. Callers can either request a clip as an observable or read one
 * that has already finished loading.
 */
using System;

using UnityEngine;

using UniRx;

using Privaren.Networking;

using BestHTTP;

public static class AudioLoader
{
    private static AsyncCache<string, NativeAudioClip> cache = 
        new AsyncCache<string, NativeAudioClip>(
            (url, progress) =>
            {
                var uri = new Uri(url);
                return HTTP.RequestBytes(new BasicRequest(uri), progress)
                    .Select(response => AudioEngine.Instance.LoadClip(response.Data))
                    .ObserveOnMainThread()
                    .DoOnError(error => Debug.LogError("Failed to load native audio clip: " + error));
            },
            true
        );

    public static IObservable<NativeAudioClip> LoadFromUrl(string url, IProgress<float> progress = null)
    {
        // Subscribing here starts the load even if the caller never subscribes, and CatchIgnore
        // keeps a failed load from throwing on this subscription.
        IObservable<NativeAudioClip> cacheObservable = cache.Get(url, progress).CatchIgnore();
        cacheObservable.Subscribe();
        return cache.Get(url, progress);
    }

    public static NativeAudioClip LoadIfInCache(string url)
    {
        if (String.IsNullOrEmpty(url))
        {
            return null;
        }

        NativeAudioClip clip;
        if (!cache.GetValueIfLoaded(url, out clip))
        {
            return null;
        }

        return clip;
    }

    public static void EmptyCache()
    {
        cache.Clear();
    }
}
