/*
 * Adapts a Unity VideoPlayer to the IPlaybackSource playback API. Construction only stores the
 * path and starts a per-frame check that keeps the playhead inside LoopRange; CreateObservable
 * then prepares a separate probe player until the video's duration is known and emits the source.
 * The real player arrives later through SetVideoPlayerSource, which replays a Play or seek
 * requested before it existed. Loop jumps are published on Looped and, through a subscription made
 * in the constructor, also on PlayheadJumped.
 */
using Evaluation;
using System;
using System.Collections;
using System.Diagnostics;
using UniRx;
using UnityEngine;
using UnityEngine.Video;
using Privaren.Utilities;

public class VideoPlaybackSource : IPlaybackSource, IDisposable
{
    #region Public properties

    // API of IPlaybackSource interface
    public TimeSpan Duration { get { return duration; } }

    public PlaybackState PlaybackState { get { return playbackState; } }

    public TimeRange? LoopRange
    {
        get
        {
            return loopRange;
        }
        set
        {
            // The range is rebuilt from its start and end; if there is no player yet or the
            // current time lies outside it, a forced seek to its start is reported on looped.
            if (value.HasValue)
            {
                TimeRange range;
                range = TimeRange.FromStartAndEnd(value.Value.Start, value.Value.End);
                loopRange = range;

                if (videoPlayer == null || !Range.Contains(range, TimeSpan.FromSeconds(videoPlayer.time)))
                {
                    SeekTo(range.Start, true, looped);
                }
            }
            else
            {
                loopRange = null;
            }
        }
    }

    public IObservable<TimeSpan> Looped { get { return looped; } }

    public IObservable<TimeSpan> PlayheadJumped { get { return playheadJumped; } }

    public bool Mute
    {
        get
        {
            // Without a player or an audio track the source reports itself muted, and the setter
            // does nothing.
            if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
            {
                return videoPlayer.GetDirectAudioMute(0);
            }
            else
            {
                return true;
            }
        }
        set
        {
            if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
            {
                videoPlayer.SetDirectAudioMute(0, value);
            }
        }
    }

    public float Volume
    {
        get
        {
            if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
            {
                return videoPlayer.GetDirectAudioVolume(0);
            }
            else
            {
                return 0.0f;
            }
        }
        set
        {
            if (videoPlayer != null && videoPlayer.audioTrackCount > 0)
            {
                videoPlayer.SetDirectAudioVolume(0, value);
            }
        }
    }

    public double PlaybackSpeed
    {
        get
        {
            return currentPlaybackRate;
        }
        set
        {
            // The rate is stored only when the player accepts it, so the getter keeps the old
            // value otherwise.
            if (videoPlayer != null && videoPlayer.canSetPlaybackSpeed)
            {
                videoPlayer.playbackSpeed = (float)value;
                currentPlaybackRate = value;
            }
        }
    }

    public PlaybackPositionEstimate? LatestPositionEstimate
    {
        get
        {
            if (videoPlayer != null)
            {
                // Pairs the player's current time with the DSP clock reading taken now.
                return new PlaybackPositionEstimate(TimeSpan.FromSeconds(videoPlayer.time), DSPTime.Now);
            }
            return null;
        }
    }

    public TimeSpan ConstantOutputLatency { get { return TimeSpan.Zero; } }

    #endregion Visible stuff

    #region Public methods and constructors

    /// <summary>
    /// Create a new video source
    /// This does not download anything or reserve native resources. Do that by using CreateObservable
    /// </summary>
    public VideoPlaybackSource(string videoPath)
    {
        this.videoPath = videoPath;
        // Every loop jump is forwarded to playheadJumped, so listeners of PlayheadJumped also see
        // loop wraps.
        Looped.Subscribe(playheadJumped);

        // Iterate runs once per frame until Dispose removes this subscription.
        seekTimestep = Observable.EveryUpdate().Subscribe(Iterate);
    }

    /// <summary>
    /// Creates an observable that emits a new video source once the video at the given url has been prepared
    /// </summary>
    public static IObservable<VideoPlaybackSource> CreateObservable(string videoUrl)
    {
        return new VideoPlaybackSource(videoUrl).SetupVideoAndMakeObservable();
    }

    public void Dispose()
    {
        // Only the per-frame loop check is stopped; the player and its event hooks stay attached.
        Disposable.SafeDispose(ref seekTimestep);
    }

    /// <summary>
    /// Send the video player component to the source playback source.
    /// </summary>
    public void SetVideoPlayerSource(VideoPlayer player)
    {
        // Handlers are removed from the old player before swapping so its events no longer change
        // this source's state.
        CleanupVideoHooks();
        videoPlayer = player;
        HookVideoToPlayEvents();
        InitializeVideoPlayer();
    }

    public class VideoLoadingFailedException : Exception
    {
        public VideoLoadingFailedException(string errorString)
            : base("Could not load video.\n" + errorString)
        { }
    }

    // Internal parameters, are not directly available through the API
    // This object stores information about a jump that happened, whilst the video was not created yet
    class DeferredSeek
    {
        public TimeSpan Position;
        public IObserver<TimeSpan> Callback;

        public DeferredSeek(TimeSpan position, IObserver<TimeSpan> callback)
        {
            Position = position;
            Callback = callback;
        }
    }

    #endregion Public methods and constructors

    #region Private stuff

    IDisposable seekTimestep;

    readonly string videoPath;
    bool wantsToBePlaying;
    DeferredSeek deferredSeek;
    Subject<TimeSpan> looped = new Subject<TimeSpan>();
    Subject<TimeSpan> playheadJumped = new Subject<TimeSpan>();
    double currentPlaybackRate;
    TimeSpan duration;
    PlaybackState playbackState;
    TimeRange? loopRange;
    VideoPlayer videoPlayer;

    /// <summary>
    /// Returns an observable for the loading operation.
    /// The observable will call the complete callback with the loaded object as an argument if preparing the video worked
    /// </summary>
    IObservable<VideoPlaybackSource> SetupVideoAndMakeObservable()
    {
        // Completes once the probe loop sees a non-zero duration, then emits this instance.
        return WaitForCondition(() => IsVideoReady).Select(_ => this);
    }

    /// <summary>
    /// A throwaway player prepares the same URL and is polled once per frame; when it is prepared,
    /// OnPrepareCompletedCallback sets duration, which makes IsVideoReady, and so the condition,
    /// true. After 30 seconds of waiting the coroutine throws VideoLoadingFailedException.
    /// </summary>
    IEnumerator AsyncResult(Func<bool> condition)
    {
        var now = DateTime.UtcNow;
        Func<double> currentWaitTimeSeconds = () => (DateTime.UtcNow - now).TotalSeconds;
        var maxWaitTimeSeconds = 30.0;

        var videoLoadCheckPlayer = new GameObject().AddComponent<VideoPlayer>();
        videoLoadCheckPlayer.source = VideoSource.Url;
        videoLoadCheckPlayer.url = videoPath;
        videoLoadCheckPlayer.Prepare();

        while (!condition())
        {
            if (videoLoadCheckPlayer != null && videoLoadCheckPlayer.isPrepared)
            {
                OnPrepareCompletedCallback(videoLoadCheckPlayer);
            }
            if (currentWaitTimeSeconds() >= maxWaitTimeSeconds)
            {
                throw new VideoLoadingFailedException("Video playback timed out");
            }
            yield return null;
        }

        // The probe object is destroyed once the condition holds.
        UnityEngine.Object.Destroy(videoLoadCheckPlayer.gameObject);
    }

    IObservable<UniRx.Unit> WaitForCondition(Func<bool> condition)
    {
        return Observable.FromMicroCoroutine(() => AsyncResult(condition));
    }

    void CleanupVideoHooks()
    {
        if (videoPlayer == null)
        {
            return;
        }
        videoPlayer.prepareCompleted -= OnPrepareCompletedCallback;
        videoPlayer.started -= OnStarted;
    }

    void HookVideoToPlayEvents()
    {
        if (videoPlayer == null)
        {
            return;
        }
        videoPlayer.prepareCompleted += OnPrepareCompletedCallback;
        videoPlayer.started += OnStarted;
    }

    void InitializeVideoPlayer()
    {
        if (videoPlayer == null)
        {
            return;
        }
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = videoPath;
        // Play and seek requests made while no player was attached are applied now, and the
        // deferred seek's callback receives its position; pending state is then cleared so it is
        // not applied twice.
        if (wantsToBePlaying)
        {
            videoPlayer.Play();
        }
        if (deferredSeek != null)
        {
            var seek = deferredSeek;
            deferredSeek = null;
            videoPlayer.time = seek.Position.ToSeconds();
            seek.Callback.OnNext(seek.Position);
        }

        currentPlaybackRate = videoPlayer.playbackSpeed;
        wantsToBePlaying = false;
        deferredSeek = null;
    }

    void OnPrepareCompletedCallback(VideoPlayer player)
    {
        // Duration is frames divided by frame rate; 3000 frames at 25 fps gives 120 seconds.
        float videoLength = ((float)player.frameCount) / player.frameRate;
        duration = TimeSpan.FromSeconds(videoLength);
    }

    void OnStarted(VideoPlayer player)
    {
        playbackState = PlaybackState.Playing;
    }

    bool IsVideoReady
    {
        // Duration stays zero until a prepare callback has run, so this doubles as the loaded
        // flag.
        get { return duration.ToSeconds() != 0; }
    }

    #endregion Private stuff

    #region IPlaybackSource implementation

    public void Play()
    {
        if (videoPlayer == null)
        {
            // With no player the request is only remembered and replayed by InitializeVideoPlayer.
            wantsToBePlaying = true;
            return;
        }

        videoPlayer.Play();
    }

    public void Pause()
    {
        if (videoPlayer == null)
        {
            wantsToBePlaying = false;
            return;
        }
        videoPlayer.Pause();
        // The Playing state is set only by the player's started event, while Paused is set here.
        playbackState = PlaybackState.Paused;
    }

    void SeekTo(TimeSpan offset, bool force, IObserver<TimeSpan> callback)
    {
        // While playing, only forced seeks go through.
        if (playbackState == PlaybackState.Playing && !force)
        {
            return;
        }

        if (LoopRange != null)
        {
            // Offsets at or past the loop end wrap to the loop start; with a 10–20 s loop, a seek
            // to 25 s lands at 10 s.
            if (offset >= LoopRange.Value.End)
            {
                offset = LoopRange.Value.Start;
            }
        }

        if (videoPlayer == null)
        {
            // Without a player the seek is stored, replacing any earlier deferred seek, and
            // reported when a player is attached.
            deferredSeek = new DeferredSeek(offset, callback);
            return;
        }

        videoPlayer.time = offset.ToSeconds();
        callback.OnNext(offset);
    }

    public void SeekTo(TimeSpan offset, bool force)
    {
        SeekTo(offset, force, playheadJumped);
    }

    public void SetFilter(BiquadFilter filter)
    {
        // Filtering has no effect on this source; the call only logs a warning.
        UnityEngine.Debug.LogWarning("SetFilter not implemented for interactive videos");
    }

    #endregion IPlaybackSource implementation

    #region Other private stuff

    void Iterate(long _)
    {
        if (LoopRange != null)
        {
            if (LatestPositionEstimate != null)
            {
                var range = LoopRange.Value;
                // Once the estimated position leaves the loop range, a forced seek to its start is
                // reported on looped.
                if (!Range.Contains(range, LatestPositionEstimate.Value.PlaybackPosition))
                {
                    SeekTo(range.Start, true, looped);
                }
            }
        }
    }
    #endregion Other private stuff
}
