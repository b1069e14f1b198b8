using System;
using System.Collections.Generic;
using Privaren.Networking;
using UniRx;

/// <summary>
/// Loads a song's backing track. Holds the track description that the SoundCloud API returns.
/// A backing track is loaded from its audio link: a compressed audio file is downloaded, a
/// SoundCloud link is first resolved to its track (title, uploader, stream) and the stream is
/// downloaded; the download is decoded into an audio file (an Mp3Song). Loaded tracks are kept by
/// their address, so loading the same audio again hands out another reference to the same track,
/// until ClearAllCachedData releases them all.
/// </summary>
public static class BackingTrackLoader
{
    private const string SoundCloudApiUrl = "https://api.soundcloud.com/";

    private static readonly Dictionary<string, ReferenceCounted<BackingTrackSong>> loadedTracks = new Dictionary<string, ReferenceCounted<BackingTrackSong>>();

    /// <summary>
    /// The backing track of an audio link. audioUrlResolved gets the track's title and uploader
    /// when the link names them (SoundCloud); progressMeta follows resolving the link and
    /// progressAudio the download. Other link types end with NotSupportedException.
    /// </summary>
    public static IObservable<ReferenceCounted<BackingTrackSong>> Load(SongAudioLink link, Action<SongAudioLink.AudioMetaData> audioUrlResolved, IProgress<float> progressMeta, IProgress<float> progressAudio)
    {
        switch (link.AudioUrlType)
        {
            case SongAudioLink.AudioLinkType.CompressedAudioFile:
                if (progressMeta != null)
                {
                    progressMeta.Report(1f);
                }
                return LoadFromUrl(link.AudioURL, link.AudioURL, progressAudio);
            case SongAudioLink.AudioLinkType.SoundCloud:
                return new BasicRequest(new UrlBuilder(SoundCloudApiUrl, "resolve").AddParameter("url", link.AudioURL).AddParameter("client_id", PrivarenSettings.SoundCloudClientId))
                    .RequestJson<SoundcloudTrack>(progressMeta)
                    .Select(response => new SongAudioLink.AudioMetaData(response.Data))
                    .Do(metaData =>
                    {
                        if (audioUrlResolved != null)
                        {
                            audioUrlResolved(metaData);
                        }
                    })
                    .SelectMany(metaData => LoadFromUrl(link.AudioURL, new UrlBuilder(metaData.StreamUrl).AddParameter("client_id", PrivarenSettings.SoundCloudClientId).ToUri().ToString(), progressAudio));
            default:
                return Observable.Throw<ReferenceCounted<BackingTrackSong>>(new NotSupportedException("Backing tracks can't be loaded from links of type " + link.AudioUrlType));
        }
    }

    /// <summary>The backing track of an audio file on this device.</summary>
    public static IObservable<ReferenceCounted<BackingTrackSong>> LoadLocal(string path)
    {
        return Observable.Defer(() =>
        {
            ReferenceCounted<BackingTrackSong> loaded;
            if (loadedTracks.TryGetValue(path, out loaded))
            {
                return Observable.Return(loaded.Reference());
            }
            return Observable.Return(Keep(path, new Mp3Song(new NativeAudioFile(path, Math.Max(16384, AudioEngine.SampleRate / 2), true))));
        });
    }

    /// <summary>Releases the kept backing tracks; tracks still referenced elsewhere stay alive until those references go.</summary>
    public static void ClearAllCachedData()
    {
        foreach (var track in loadedTracks.Values)
        {
            track.Dispose();
        }
        loadedTracks.Clear();
    }

    private static IObservable<ReferenceCounted<BackingTrackSong>> LoadFromUrl(string key, string url, IProgress<float> progress)
    {
        ReferenceCounted<BackingTrackSong> loaded;
        if (loadedTracks.TryGetValue(key, out loaded))
        {
            if (progress != null)
            {
                progress.Report(1f);
            }
            return Observable.Return(loaded.Reference());
        }
        return new BasicRequest(url)
            .DownloadFile(progress)
            .SelectMany(download => AudioDecoder.DecodeFile(download))
            .ObserveOnMainThread()
            .Select(decoded => Keep(key, new Mp3Song(decoded.AudioFile, decoded.CleanupAction)));
    }

    /// <summary>Keeps a reference to a new track under its key and hands out the first one.</summary>
    private static ReferenceCounted<BackingTrackSong> Keep(string key, BackingTrackSong song)
    {
        var track = ReferenceCounted.Create<BackingTrackSong>(song);
        loadedTracks[key] = track.Reference();
        return track;
    }

    /// <summary>A SoundCloud track: title, uploader and stream address.</summary>
    public class SoundcloudTrack
    {
        public string Title { get; set; }
        public TrackUser User { get; set; }
        [Newtonsoft.Json.JsonProperty("stream_url")]
        public string StreamUrl { get; set; }
    }

    public class TrackUser
    {
        public string Username { get; set; }
    }
}
