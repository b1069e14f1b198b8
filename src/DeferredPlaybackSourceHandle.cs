/*
 * Wraps a video playback source as a backing track, exposes it through the playback source
 * interface and reports its duration; disposing releases nothing.
 */
using System;

public class DeferredPlaybackSourceHandle: BackingTrackSong
{
	public readonly VideoPlaybackSource DeferredPlaybackSource;

	public DeferredPlaybackSourceHandle(VideoPlaybackSource source) {
		DeferredPlaybackSource = source;
	}

	public IPlaybackSource PlaybackSource { 
		get {
			return DeferredPlaybackSource; 
		} 
	}

	public override TimeSpan Duration { 
		get { return DeferredPlaybackSource.Duration; } 
	}

	public override void Dispose() {
	}
}
