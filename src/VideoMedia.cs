/*
 * Wraps a Unity VideoPlayer as a playback source for a video at a URL. Create loads the clip on a
 * throwaway player, polling each frame until its duration is known, and only then emits the media.
 * A display player is attached later through AssignVideoPlayer; play and seek requests made before
 * that are stored and applied on attach, while the volume, mute and speed setters do nothing
 * without a player.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.Video;

public class VideoMedia : IPlaybackSource
{
	public class VideoLoadingException : Exception
	{
		public VideoLoadingException(string message) : base("Could not load video.\n" + message) { }
	}

	private readonly string videoPath;

	private bool playWhenReady;
	private TimeSpan? pendingSeekTime = null;
	private double playbackSpeed;
	private TimeSpan duration; // Don't trust VideoPlayer.length, it's inlikely to ever be correct (and might always be 0)
	private PlaybackState playbackState;
	private VideoPlayer videoPlayer;

	public VideoMedia(string videoPath)
	{
		this.videoPath = videoPath;
	}

	public static IObservable<VideoMedia> Create(string uriStr)
	{
		return new VideoMedia(uriStr).CreateObservable();
	}

	private IObservable<VideoMedia> CreateObservable()
	{
		return PrepareVideoPlayer(() => IsVideoReady)
			.Select((_) => this);
	}

	public void AssignVideoPlayer(VideoPlayer videoPlayer)
	{
		UnregisterVideoPlayerCallbacks();

		this.videoPlayer = videoPlayer;

		RegisterVideoPlayerCallbacks();

		ApplyLatestPropertiesToVideoPlayer();
	}

	/// <summary>
	/// Readiness rests only on a non-zero duration, which only OnPrepareCompleted sets.
	/// </summary>
	private bool IsVideoReady
	{
		get { return duration.ToSeconds() != 0; }
	}

	private IEnumerator VideoLoadingYieldInstruction(Func<bool> isLoaded)
	{
		var timeAtSecondsSinceGameStart = DateTime.UtcNow;
		const double timeoutSeconds = 30;
		Func<double> totalTimeElapsed = () => (DateTime.UtcNow - timeAtSecondsSinceGameStart).TotalSeconds;

		var loadingVideoPlayer = new GameObject().AddComponent<VideoPlayer>();
		loadingVideoPlayer.source = VideoSource.Url;
		loadingVideoPlayer.url = videoPath;
		loadingVideoPlayer.Prepare();

		// Checked once per frame: when the loading player finishes preparing, its duration is
		// copied in, which ends the loop; after 30 s without it a VideoLoadingException is thrown.
		while (!isLoaded())
		{
			if (loadingVideoPlayer != null && loadingVideoPlayer.isPrepared)
			{
				OnPrepareCompleted(loadingVideoPlayer);
			}
			if (!isLoaded())
			{
				if (totalTimeElapsed() >= timeoutSeconds)
					throw new VideoLoadingException("Video playback timed out");
			}

			yield return null;
		}

		UnityEngine.Object.Destroy(loadingVideoPlayer.gameObject);
	}

	private IObservable<Unit> PrepareVideoPlayer(Func<bool> isLoaded)
	{
		return Observable.FromMicroCoroutine(() => VideoLoadingYieldInstruction(isLoaded)); // Coroutine on Time.frameCount
	}

	private void UnregisterVideoPlayerCallbacks()
	{
		if (videoPlayer == null)
			return;

		videoPlayer.prepareCompleted -= OnPrepareCompleted;
		videoPlayer.started -= OnStarted;
	}

	private void RegisterVideoPlayerCallbacks()
	{
		if (videoPlayer == null)
			return;

		videoPlayer.prepareCompleted += OnPrepareCompleted;
		videoPlayer.started += OnStarted;
	}

	private void ApplyLatestPropertiesToVideoPlayer()
	{
		if (videoPlayer == null)
			return;

		videoPlayer.source = VideoSource.Url;
		videoPlayer.url = videoPath;

		if (playWhenReady)
			videoPlayer.Play();

		if (pendingSeekTime.HasValue)
			videoPlayer.time = pendingSeekTime.Value.ToSeconds();

		// Speed is read back from the attached player rather than pushed to it.
		playbackSpeed = videoPlayer.playbackSpeed;

		// Reset state so that it can't be assigned twice
		playWhenReady = false;
		pendingSeekTime = null;
	}

	void OnPrepareCompleted(VideoPlayer source)
	{
		// Duration comes from frame count and frame rate, so 300 frames at 30 fps gives 10 s.
		var durationInSeconds = (float)source.frameCount / source.frameRate;
		duration = TimeSpan.FromSeconds(durationInSeconds);
	}

	void OnStarted(VideoPlayer source)
	{
		playbackState = PlaybackState.Playing;
	}

	public TimeSpan Duration
	{
		get { return duration; }
	}

	public PlaybackState PlaybackState
	{
		get { return playbackState; }
	}

	public bool Mute
	{
		get
		{
			// With no player or no audio track, Mute reports true and Volume reports 0, and only
			// track 0 is ever read or changed.
			if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
				return videoPlayer.GetDirectAudioMute(0);

			return true;
		}

		set
		{
			if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
				videoPlayer.SetDirectAudioMute(0, value);
		}
	}

	public float Volume
	{
		get
		{
			if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
				return videoPlayer.GetDirectAudioVolume(0);

			return 0f;
		}

		set
		{
			if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
				videoPlayer.SetDirectAudioVolume(0, value);
		}
	}

	public double PlaybackSpeed
	{
		get { return playbackSpeed; }
		set
		{
			// A player that cannot change speed leaves both the player and the stored value
			// unchanged.
			if (videoPlayer != null && videoPlayer.canSetPlaybackSpeed)
			{
				videoPlayer.playbackSpeed = (float)value;
				playbackSpeed = value;
			}
		}
	}

	public PlaybackPositionEstimate? LatestPositionEstimate
	{
		get
		{
			// The estimate pairs the player's current time with the DSP clock's now, and is null
			// while no player is attached.
			return videoPlayer != null ? new PlaybackPositionEstimate(TimeSpan.FromSeconds(videoPlayer.time), DSPTime.Now) : default(PlaybackPositionEstimate?);
		}
	}

	public TimeSpan ConstantOutputLatency
	{
		get { return TimeSpan.Zero; } // No impact on latency
	}

	public void Play()
	{
		if (videoPlayer == null)
			playWhenReady = true;
		else
			videoPlayer.Play();
	}

	public void Pause()
	{
		if (videoPlayer == null)
			playWhenReady = false;
		else
		{
			videoPlayer.Pause();
			playbackState = PlaybackState.Paused;
		}
	}

	/// <summary>
	/// While playing, seeks are ignored unless forceStart is set; without a player the last
	/// requested time is kept and applied on attach.
	/// </summary>
	public void SeekTo(TimeSpan time, bool forceStart)
	{
		if (playbackState == PlaybackState.Playing && !forceStart)
			return;

		if (videoPlayer == null)
			pendingSeekTime = time;
		else
			videoPlayer.time = time.ToSeconds();
	}

	public void SetFilter(BiquadFilter filter) // Not currently supported for video
	{
		Debug.LogWarning("SetFilter not implemented for interactive videos");
	}
}
