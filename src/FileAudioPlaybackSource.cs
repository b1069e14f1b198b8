/*
 * Plays a native audio file through an engine file producer and reports the playhead position. The
 * constructor creates the producer and subscribes a per-frame poll that refreshes the position
 * estimate and playback state. Play and Pause toggle the producer's Paused flag, and Volume and
 * Mute combine into the producer's volume. SeekTo moves the file and holds the estimate at the
 * target until the native position passes it. Dispose ends the poll and then releases the
 * producer.
 */
using System;
using UniRx;

public class FileAudioPlaybackSource : IDisposable, IPlaybackSource
{
    private NativeAudioFile audioFile;
    private AudioEngine.AudioFileProducer fileProducer;
    /// <summary>
    /// Emits the requested position on each seek, before the native position has caught up.
    /// </summary>
    private readonly Subject<TimeSpan> playheadJumped = new Subject<TimeSpan>();

    public FileAudioPlaybackSource(NativeAudioFile audioFile)
    {
        this.audioFile = audioFile;
        this.fileProducer = new AudioEngine.AudioFileProducer(AudioEngine.Instance,  audioFile);

        audioPositionPoller = UniRx.Observable.EveryUpdate().Subscribe(EnsurePollUpdate);
    }

    public void Dispose()
    {
        // The poll is released first so EnsurePollUpdate cannot run against a released producer.
        Disposable.SafeDispose(ref audioPositionPoller);
        Disposable.SafeDispose(ref fileProducer);
    }

    public double PitchRatio { get; set; }

    public void Play()
    {
        fileProducer.Paused = false;
    }
    public void Pause()
    {
        fileProducer.Paused = true;
    }

    /// <summary>
    /// True from a seek until the first poll whose native position exceeds the seek target.
    /// </summary>
    bool mSeek = false;

    public void SeekTo(TimeSpan playbackPosition, bool stopPlayback)
    {
        // The estimate jumps to the target at once, so readers see the new position before the
        // poll confirms it.
        estimate = new PlaybackPositionEstimate(playbackPosition, DSPTime.Now);
        audioFile.SeekTo(playbackPosition);
        mSeek = true;
        playheadJumped.OnNext(playbackPosition);
    }
    public void SetFilter(BiquadFilter filter)
    {
    }
    public TimeSpan Duration
    {
        get
        {
            return audioFile.Duration;
        }
    }

    bool mMute = false;
    float mVolume = 1.0f;

    public PlaybackState PlaybackState { get; private set; }

    // The file plays through once: a loop range is kept but never reached, so Looped never fires.
    public TimeRange? LoopRange { get; set; }
    public IObservable<TimeSpan> Looped { get { return Observable.Never<TimeSpan>(); } }
    public IObservable<TimeSpan> PlayheadJumped { get { return playheadJumped; } }

    public bool Mute
    {
        get
        {
            return mMute;
        }
        set
        {
            mMute = value;
            // Mute and Volume both write the producer volume: setting Volume to 0.5 while muted
            // stores 0.5 but leaves the producer at 0, and unmuting then writes 0.5.
            fileProducer.Volume = mMute ? 0.0f : Volume;
        }
    }



    public float Volume
    {
        get
        {
            return mVolume;
        }
        set
        {
            mVolume = value;
            fileProducer.Volume = Mute ? 0.0f : mVolume;
        }
    }

    public double PlaybackSpeed
    {
        get
        {
            return 1.0;
        }
        set { }
    }

    public PlaybackPositionEstimate? LatestPositionEstimate
    {
        get
        {
            return estimate;
        }
    }

    public TimeSpan ConstantOutputLatency
    {
        get
        {
            return LatencyManager.OutputLatency;
        }
    }

    private IDisposable audioPositionPoller;
    private PlaybackPositionEstimate estimate = new PlaybackPositionEstimate(TimeSpan.Zero, DSPTime.Now);

    void EnsurePollUpdate(long val)
    {
        var numFramesPosition = audioFile.NativePosition;
        // seek causes position to be incorrect for a bit
        if (mSeek)
        {
            // Strictly greater, so stale readings are discarded; after a seek from 12 s to 30 s, a
            // reading of 12 s leaves the estimate at 30 s.
            if (numFramesPosition > estimate.PlaybackPosition)
            {
                estimate = new PlaybackPositionEstimate(numFramesPosition, DSPTime.Now);
                mSeek = false;
            }
        }
        else
        {
            estimate = new PlaybackPositionEstimate(numFramesPosition, DSPTime.Now);
        }

        // Paused wins over reaching the end, so a paused file at its end reports Paused.
        this.PlaybackState = fileProducer.Paused ? PlaybackState.Paused : audioFile.IsAtEnd ? PlaybackState.ReachedEnd : PlaybackState.Playing;
    }
}
