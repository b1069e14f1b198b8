/*
 * Loads one backing track at a time from a link and keeps it in static fields as a cache. Load
 * either waits for a load already running, hands back the cached track when the same
 * BackingTrackData is asked for again, or calls StartLoading. StartLoading empties the cache and
 * branches on the link type: a plain audio file is downloaded and decoded, a SoundCloud link is
 * resolved to metadata before its stream is downloaded and decoded, and a YouTube link opens a
 * player. The OnLoaded, OnLoadError, OnLoadTerminated and OnLoadCancelled hooks update the shared
 * fields as the chain finishes.
 */
using System;
using System.IO;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using Privaren.Networking;
using FileDownload = Privaren.Networking.Download;

public static class BackingTrackLoader
{
    /// <summary>
    /// The data the cached track belongs to, which Load compares with == to spot a cache hit. It is
    /// set as soon as loading starts and cleared again on error or cancellation.
    /// </summary>
    private static BackingTrackData _loadedBackingTrackData;
    private static BackingTrackData.SoundcloudMetaData? _loadedSoundcloudMetaData;
    /// <summary>
    /// The cache's own reference; ClearAllCachedData disposes it.
    /// </summary>
    private static ReferenceCounted<BackingTrack> _loadedBackingTrack;
    /// <summary>
    /// Non-null while a load is running, so that Load can queue later requests behind it.
    /// </summary>
    private static IObservable<ReferenceCounted<BackingTrack>> _loadingBackingTrack;

    private const string SoundcloudApiUrl = "https://api.soundcloud.com/";
    private const string SoundcloudClientId = "YOUR_SOUNDCLOUD_CLIENT_ID";

    public class SoundcloudTrack
    {
        public string Title {get; set;}
        public SoundcloudUser User {get; set;}

        [JsonProperty("stream_url")]
        public string StreamUrl {get; set;}

        public SoundcloudTrack()
        {
        }
    }

    public class SoundcloudUser
    {
        public string Username {get; set;}

        public SoundcloudUser()
        {
        }
    }

    /// <summary>
    /// Pairs a finished download with its SoundCloud metadata, so DecodeDownload can hand both to
    /// the new DecodedBackingTrack; MetaData is null for plain audio files.
    /// </summary>
    private class SoundcloudDownload
    {
        public readonly FileDownload Download;
        public readonly BackingTrackData.SoundcloudMetaData? MetaData;

        public SoundcloudDownload(FileDownload download, BackingTrackData.SoundcloudMetaData? metaData)
        {
            Download = download;
            MetaData = metaData;
        }
    }

    public static IObservable<ReferenceCounted<BackingTrack>> Load(BackingTrackData backingTrackData,
        Action<BackingTrackData.SoundcloudMetaData> onMetaData = null,
        IProgress<float> downloadProgress = null,
        IProgress<float> metaDataProgress = null)
    {
        if (_loadingBackingTrack != null) {
            // CatchIgnore drops the running load's error so the queued request still starts, and
            // calling Load again afterwards lets the cache check see what that load left behind.
            return _loadingBackingTrack.CatchIgnore().ContinueWith(previousTrack => Load(backingTrackData, onMetaData, downloadProgress));
        } else {
            // Stores the metadata so a later cache hit can replay it, and passes it on only when a
            // value is present.
            Action<BackingTrackData.SoundcloudMetaData?> handleMetaData = metaData => {
                _loadedSoundcloudMetaData = metaData;
                if (onMetaData != null && metaData != null) {
                    onMetaData(metaData.Value);
                }
                if (metaDataProgress != null) {
                    metaDataProgress.Report(1f);
                }
            };

            // Cache hit: metadata is replayed only if some was stored, so a plain file or YouTube
            // hit reports no metadata progress.
            if (_loadedBackingTrackData == backingTrackData) {
                if (_loadedSoundcloudMetaData != null) {
                    handleMetaData(_loadedSoundcloudMetaData);
                }

                // Hands out the cached ReferenceCounted instance itself; no new reference is taken
                // here.
                return Observable.Return(_loadedBackingTrack);
            } else {
                // OnLoaded stores the track and clears the in-flight marker, an error clears the
                // loaded data so the next request reloads, and termination or cancellation also
                // clear the in-flight marker.
                _loadingBackingTrack = StartLoading(backingTrackData, handleMetaData, downloadProgress, metaDataProgress)
                    .Do<ReferenceCounted<BackingTrack>>(OnLoaded)
                    .DoOnError<ReferenceCounted<BackingTrack>>(OnLoadError)
                    .DoOnTerminate(OnLoadTerminated)
                    .DoOnCancel(OnLoadCancelled);
                return _loadingBackingTrack;
            }
        }
    }

    static IObservable<ReferenceCounted<BackingTrack>> StartLoading(BackingTrackData backingTrackData,
        Action<BackingTrackData.SoundcloudMetaData?> onMetaData,
        IProgress<float> downloadProgress,
        IProgress<float> metaDataProgress)
    {
        // Clearing first disposes the previously cached track, so at most one track is held.
        ClearAllCachedData();
        _loadedBackingTrackData = backingTrackData;

        switch (backingTrackData.AudioUrlType)
        {
            case BackingTrackData.UrlType.CompressedAudioFile:
                // The null is still stored, which replaces any metadata left from an earlier
                // SoundCloud track.
                onMetaData(null);// We don't know the title
                return LoadCompressedAudioFile(backingTrackData.AudioURL, downloadProgress);
            case BackingTrackData.UrlType.SoundCloud:
                return LoadSoundcloud(backingTrackData.AudioURL, onMetaData, downloadProgress, metaDataProgress);
            case BackingTrackData.UrlType.YouTube:
                onMetaData(null); // We don't know the title
                return LoadYouTube(backingTrackData.AudioURL);
        }

        // Returned as an observable error instead of thrown, so the hooks attached in Load still
        // run and OnLoadError resets the loaded data.
        return Observable.Throw<ReferenceCounted<BackingTrack>>(new ArgumentException(string.Format("Trying to load backing track from link with unsupported type ({0})", backingTrackData.AudioUrlType)));
    }

    public static IObservable<ReferenceCounted<BackingTrack>> LoadLocal(string path)
    {
        return LocalAudio.Load(path).Select(CreateFromLocalAudio);
    }

    private static ReferenceCounted<BackingTrack> CreateFromLocalAudio(LocalAudio localAudio)
    {
        return ReferenceCounted<BackingTrack>.Create(new LocalAudioBackingTrack(localAudio));
    }

    public static IObservable<TimeSpan> GetDuration(BackingTrackData backingTrackData)
    {
        return Load(backingTrackData).Select(GetTrackDuration);
    }

    private static TimeSpan GetTrackDuration(ReferenceCounted<BackingTrack> backingTrack)
    {
        return backingTrack.Target.Duration;
    }

    public static void ClearAllCachedData()
    {
        _loadedBackingTrackData = null;
        _loadedSoundcloudMetaData = null;
        _loadingBackingTrack = null;

        // A count above 1 means some holder other than this cache still keeps the track alive
        // after the cache lets go.
        if (_loadedBackingTrack != null && _loadedBackingTrack.GlobalRefCount > 1)
        {
            Debug.LogWarning("BackingTrack still alive after BackingTrackLoader.ClearAllCachedData");
        }

        Disposable.SafeDispose(ref _loadedBackingTrack);
    }

    static IObservable<ReferenceCounted<BackingTrack>> LoadCompressedAudioFile(string url, IProgress<float> progress)
    {
        return HTTP
            .DownloadFile(new Uri(url), HTTP.ListenToProgress(progress))
            .SelectMany<FileDownload, ReferenceCounted<BackingTrack>>(DecodeDownloadWithoutMetaData);
    }

    static IObservable<ReferenceCounted<BackingTrack>> LoadYouTube(string url)
    {
        var videoId = YouTubeLinks.GetVideoId(url);
        var videoSize = new Vector2();

        return YouTubePlayer
            .Open(videoId, videoSize)
            .Select<YouTubePlaybackSource, ReferenceCounted<BackingTrack>>(CreateFromYouTube);
    }

    static ReferenceCounted<BackingTrack> CreateFromYouTube(YouTubePlaybackSource playbackSource)
    {
        return ReferenceCounted.Create<BackingTrack>(new YouTubeBackingTrack(playbackSource));
    }

    static IObservable<ReferenceCounted<BackingTrack>> DecodeDownloadWithoutMetaData(FileDownload download)
    {
        return DecodeDownload(new SoundcloudDownload(download, null));
    }

    static IObservable<ReferenceCounted<BackingTrack>> DecodeDownload(SoundcloudDownload soundcloudDownload)
    {
        // Select builds the track wherever decoding finishes, while ObserveOnMainThread makes
        // subscribers receive it on Unity's main thread.
        return AudioDecoder.Decode(soundcloudDownload.Download)
            .Select(decoded => ReferenceCounted.Create<BackingTrack>(new DecodedBackingTrack(decoded.AudioFile, decoded.CleanupAction, soundcloudDownload.MetaData)))
            .ObserveOnMainThread();
    }

    public static IObservable<ReferenceCounted<BackingTrack>> LoadSoundcloud(string soundcloudUrl, Action<BackingTrackData.SoundcloudMetaData?> onMetaData,
        IProgress<float> downloadProgress = null, IProgress<float> metaDataProgress = null)
    {
        // The SoundCloud chain first resolves the page link to metadata, reports it, then
        // downloads the stream and decodes it with that metadata attached.
        return ResolveSoundcloudMetaData(soundcloudUrl, metaDataProgress)
            .Do(metaData =>
            {
                if (onMetaData != null)
                {
                    onMetaData(metaData);
                }
            })
            .SelectMany(metaData => DownloadSoundcloudStream(metaData, downloadProgress).Select(download => new SoundcloudDownload(download, metaData))
                .SelectMany(DecodeDownload));
    }

    public static IObservable<FileDownload> DownloadSoundcloudStream(BackingTrackData.SoundcloudMetaData metaData, IProgress<float> progress = null)
    {
        // The stream URL from the metadata is only downloadable with the client id appended as a
        // query parameter.
        var streamUrl = new UrlBuilder(metaData.StreamUrl).WithClientId();
        return HTTP.DownloadFile((Uri)streamUrl, HTTP.ListenToProgress(progress));
    }

    public static IObservable<BackingTrackData.SoundcloudMetaData> ResolveSoundcloudMetaData(string soundcloudUrl, IProgress<float> progress)
    {
        // The API's resolve endpoint turns the page link given in the url parameter into track
        // JSON, and ToMetaData maps that JSON to SoundcloudMetaData.
        return HTTP.RequestJson<SoundcloudTrack>((Uri)new UrlBuilder(SoundcloudApiUrl, "resolve")
            .AddParameter("url", soundcloudUrl).WithClientId(), HTTPMethods.Get,
                HTTP.ListenToProgress(progress)).Select(ToMetaData);
    }

    private static BackingTrackData.SoundcloudMetaData ToMetaData(ObjectResponse<SoundcloudTrack> response)
    {
        return new BackingTrackData.SoundcloudMetaData(response.Data);
    }

    private static UrlBuilder WithClientId(this UrlBuilder urlBuilder)
    {
        return urlBuilder.AddParameter("client_id", SoundcloudClientId);
    }

    /// <summary>
    /// The emitted track becomes the cached one, and clearing the in-flight marker lets the next
    /// Load skip queuing.
    /// </summary>
    static void OnLoaded(ReferenceCounted<BackingTrack> backingTrack)
    {
        _loadedBackingTrack = backingTrack;
        _loadingBackingTrack = null;
    }

    /// <summary>
    /// Only the data is cleared, so a retry with the same data misses the cache and loads again;
    /// OnLoadTerminated clears the in-flight marker.
    /// </summary>
    static void OnLoadError(Exception exception)
    {
        _loadedBackingTrackData = null;
    }

    static void OnLoadTerminated()
    {
        _loadingBackingTrack = null;
    }

    /// <summary>
    /// Cancellation resets both fields so the next Load starts a fresh load rather than waiting on
    /// or reusing a cancelled one.
    /// </summary>
    static void OnLoadCancelled()
    {
        _loadedBackingTrackData = null;
        _loadingBackingTrack = null;
    }

}
