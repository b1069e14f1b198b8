using System;

public class DeferredPlaybackSourceHandle: PlaybackSourceHandle
{
	public readonly DeferredPlaybackSource DeferredPlaybackSource;

	public DeferredPlaybackSourceHandle(DeferredPlaybackSource source) {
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

	/// <summary>
	/// The handle owns nothing, so disposing it leaves the deferred source untouched.
	/// </summary>
	public override void Dispose() {
	}
}
