/*
 * Simulates a playhead without playing audio. Each Unity frame, while Playing, the position
 * advances by the elapsed DSP time scaled by PlaybackSpeed, and it wraps to the loop start once it
 * reaches the loop end. Seeks and wraps both publish on PlayheadJumped, but only wraps during a
 * frame update also publish on Looped. Every update and seek refreshes LatestPositionEstimate with
 * the position and the DSP time it was sampled at. Dispose ends the per-frame subscription.
 */
#region Usings

using System;
using UnityEngine;
using UniRx;
using Privaren.Utilities;

#endregion

/// <summary>
/// Playback source that only simulates the movement of the playhead, without playing any audio.
/// </summary>
public class FakePlaybackSource : IPlaybackSource
{
    private readonly IDisposable _updateResource;
    private readonly Subject<TimeSpan> _playheadJumped;

    /// <summary>
    /// Starts paused at zero at normal speed; once a frame the playhead moves on while playing.
    /// </summary>
    public FakePlaybackSource()
    {
        PlaybackSpeed = 1;
        sampleTime = DSPTime.Now;
        _playheadJumped = new Subject<TimeSpan>();
        PlayheadJumped = _playheadJumped;
        var looped = new Subject<TimeSpan>();
        Looped = looped;
        // Update receives the looped subject directly, because Looped exposes it only as an
        // IObservable. The subscription runs until Dispose.
        _updateResource = Observable.EveryUpdate().Subscribe(_ => Update(looped));
    }

    #region IPlaybackSource implementation

    TimeSpan timeSpan;
    DSPTime sampleTime;
    TimeRange? loopRange;
    public TimeRange? LoopRange
    {
        get
        {
            return loopRange;
        }
        set
        {
            loopRange = value;

            if (value != null)
            {
                TimeRange safeValue = value.Value;
                // A new loop range that excludes the current position moves the playhead to its
                // start through SeekTo, which also publishes on PlayheadJumped.
                if (!safeValue.Contains(timeSpan))
                {
                    SeekTo(safeValue.Start);
                }
            }
        }
    }

    public void Dispose()
    {
        _updateResource.Dispose();
    }

    public IObservable<TimeSpan> Looped { get; private set; }

    public IObservable<TimeSpan> PlayheadJumped { get; private set; }

    public void Play()
    {
        this.PlaybackState = PlaybackState.Playing;
    }

    public void Pause()
    {
        this.PlaybackState = PlaybackState.Paused;
    }

    public void SeekTo(TimeSpan timeSpan, bool notify = true)
    {
        var now = DSPTime.Now;

        if (notify)
        {
            // With notify set, a target at or past the loop end becomes the loop start. Without
            // it, the target is kept even outside the loop, yet PlayheadJumped still fires.
            JumpIfNecessary(ref timeSpan);
        }

        this.timeSpan = timeSpan;
        // Resetting the sample time makes the next Update count only the time elapsed after the
        // seek.
        sampleTime = now;
        LatestPositionEstimate = new PlaybackPositionEstimate(timeSpan, now);
        _playheadJumped.OnNext(this.timeSpan);
    }

    public void SetFilter(BiquadFilter filter) { }

    public TimeSpan Duration => TimeSpan.Zero;

    public PlaybackState PlaybackState { get; private set; }

    public bool Mute { get; set; }
    public float Volume { get; set; }
    public double PlaybackSpeed { get; set; }

    public PlaybackPositionEstimate? LatestPositionEstimate { get; private set; }

    public TimeSpan ConstantOutputLatency => TimeSpan.Zero;
    #endregion

    private void Update(IObserver<TimeSpan> observer)
    {
        var now = DSPTime.Now;

        bool jumped = false;
        if (this.PlaybackState == PlaybackState.Playing)
        {
            timeSpan += TimeExtensions.ScaleBy(now - sampleTime, PlaybackSpeed);
            jumped = JumpIfNecessary(ref timeSpan);
        }
        // This runs even while paused, so resuming adds no paused time to the position.
        sampleTime = now;

        // We don't want to update positions with old data.
        LatestPositionEstimate = new PlaybackPositionEstimate(timeSpan, now);

        if (jumped)
        {
            observer.OnNext(timeSpan);
            _playheadJumped.OnNext(timeSpan);
        }
    }

    /// <summary>
    /// Only the end boundary is checked, and any overshoot is dropped. For example, with a loop of
    /// 2 s to 4 s, a position of 4.01 s becomes exactly 2 s. A position before the start is left
    /// unchanged.
    /// </summary>
    private bool JumpIfNecessary(ref TimeSpan value)
    {
        if (LoopRange != null)
        {
            if (value >= LoopRange.Value.End)
            {
                value = LoopRange.Value.Start;
                return true;
            }
        }

        return false;
    }
}
