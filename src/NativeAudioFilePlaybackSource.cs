/*
 * Wraps an audio file in an engine producer that plays it, and polls the file's native position
 * each frame to keep a time-stamped position estimate and the playback state current. Play and
 * Pause only flip the producer's paused flag. SeekTo moves the file, resets the estimate to the
 * requested position and raises PlayheadJumped, and then the per-frame poll holds that estimate
 * until the native position passes it. Dispose ends the per-frame subscription and releases the
 * producer.
 */
using System;
using JetBrains.Annotations;
using UniRx;

// This class takes a NativeAudioFile and makes it satisfy the IPlaybackSource interface.
[UsedImplicitly]
public class NativeAudioFilePlaybackSource : IDisposable, IPlaybackSource
{
    private NativeAudioFile audioFile;
    private AudioEngine.AudioFileProducer producer;
    /// <summary>
    /// Starts at zero, stamped with construction time, so LatestPositionEstimate has a value before
    /// the first frame's update.
    /// </summary>
    private PlaybackPositionEstimate positionEstimate = new PlaybackPositionEstimate(TimeSpan.Zero, DSPTime.Now);
    /// <summary>
    /// Set by SeekTo and cleared by OnUpdate once the native position moves past the seek target.
    /// </summary>
    private bool awaitingPositionUpdate;
    private IDisposable updateSubscription;
    private readonly Subject<TimeSpan> playheadJumped = new Subject<TimeSpan>();
    private bool muted;
    private float volume = 1;

    public NativeAudioFilePlaybackSource(NativeAudioFile audioFile)
    {
        this.audioFile = audioFile;
        producer = new AudioEngine.AudioFileProducer(AudioEngine.Instance, audioFile);
        // EveryUpdate emits once per frame; OnUpdate ignores the frame count it is given.
        updateSubscription = Observable.EveryUpdate().Subscribe(OnUpdate);
    }

    public void Dispose()
    {
        Disposable.SafeDispose(ref updateSubscription);
        Disposable.SafeDispose(ref producer);
    }

    public TimeSpan Duration { get { return audioFile.Duration; } }

    public PlaybackState PlaybackState { get; private set; }
    public TimeRange? LoopRange { get; set; }
    public IObservable<TimeSpan> Looped { get; }
    public IObservable<TimeSpan> PlayheadJumped { get { return playheadJumped; } }

    public void Play()
    {
        producer.Paused = false;
    }

    public void Pause()
    {
        producer.Paused = true;
    }

    public void SeekTo(TimeSpan position, bool userInitiated)
    {
        // The estimate is set before the file moves, so OnUpdate compares later native positions
        // against the new target: after seeking to 10 s, it waits for a native position above 10
        // s.
        positionEstimate = new PlaybackPositionEstimate(position, DSPTime.Now);
        audioFile.SeekTo(position);
        awaitingPositionUpdate = true;
        playheadJumped.OnNext(position);
    }

    public bool Mute
    {
        get { return muted; }
        set
        {
            muted = value;
            // Mute and Volume both write the producer volume, so muting keeps the stored volume:
            // at volume 0.8, muting gives 0 and unmuting restores 0.8.
            producer.Volume = muted ? 0 : Volume;
        }
    }

    public float Volume
    {
        get { return volume; }
        set
        {
            volume = value;
            producer.Volume = Mute ? 0 : volume;
        }
    }

    /// <summary>
    /// Speed is fixed at 1, and assignments are ignored.
    /// </summary>
    public double PlaybackSpeed { get { return 1d; } set { } }

    public void SetFilter(BiquadFilter filter)
    {
        // Filters? Not supported on NativeAudioFile.
    }

    public PlaybackPositionEstimate? LatestPositionEstimate => positionEstimate;

    public TimeSpan ConstantOutputLatency => LatencyManager.OutputLatency;

    private void OnUpdate(long _)
    {
        var playheadTime = audioFile.NativePosition;
        if (awaitingPositionUpdate)
        {
            // The native library is buffering some audio at the start of its playback. Wait until the
            // playback position is updated before resuming.
            if (playheadTime > positionEstimate.PlaybackPosition)
            {
                positionEstimate = new PlaybackPositionEstimate(playheadTime, DSPTime.Now);
                awaitingPositionUpdate = false;
            }
        }
        else
        {
            positionEstimate = new PlaybackPositionEstimate(playheadTime, DSPTime.Now);
        }
        // Paused takes precedence over ReachedEnd, so a paused file at its end reports Paused.
        PlaybackState = producer.Paused ? PlaybackState.Paused :
                        audioFile.IsAtEnd ? PlaybackState.ReachedEnd : PlaybackState.Playing;
    }
}
