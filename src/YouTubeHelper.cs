using System;
using System.IO;
using UnityEngine;
using BestHTTP;

/// <summary>
/// Represents a video playback source of a YouTube video.
/// </summary>
public class YouTubeMediaPlaybackSource : BackingTrackSong {
    /// <summary>
    /// Reads through the wrapped source, so it needs that source to be present.
    /// </summary>
    public override TimeSpan Duration { get { return PlaybackSource.Duration; } }

    private YouTubePlaybackSource playbackSource;

    public YouTubeMediaPlaybackSource(YouTubePlaybackSource playbackSource) {
        this.playbackSource = playbackSource;
    }

    public YouTubePlaybackSource PlaybackSource { get { return playbackSource; } }

    /// <summary>
    /// This wrapper owns the YouTube source and disposes it along with itself.
    /// </summary>
    public override void Dispose() {
        Disposable.SafeDispose<YouTubePlaybackSource>(ref playbackSource);        
	}
}

/// <summary>
/// Represents a reference to content and where it originates from.
/// </summary>
public class MediaContent {
    public MediaContent(string Path, TypeOfContentOrigin Origin) {
        // The parameters are capitalised like the properties and shadow them, so "this." is
        // required.
        this.Path = Path;
        this.Origin = Origin;
    }

    public string Path { get; private set; }
    public TypeOfContentOrigin Origin { get; private set; }
}
