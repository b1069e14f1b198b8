/*
 * Stands in for a backing track by moving the playhead forward on each Unity frame while the
 * in-air position is within SongLength. Update compares the derived PlaybackState with the last
 * value it pushed and publishes any difference through a BehaviorSubject, so PlaybackStates first
 * replays Buffering and then reports changes. The jump stream never emits, speed is fixed at 1 and
 * there is no loop range.
 */
using System;
using UniRx;
using UnityEngine;

public class MockBackingTrackStateProvider : MonoBehaviour, IBackingTrackStateProvider
{
    private PlaybackState previousState;

    private IObservable<TimeSpan> playheadJumped = Observable.Never<TimeSpan>(); 
    /// <summary>
    /// Replays the latest state to new subscribers; it reports Buffering until Update publishes a
    /// change.
    /// </summary>
    private readonly BehaviorSubject<PlaybackState> playbackState = new BehaviorSubject<PlaybackState>(PlaybackState.Buffering);

    public void Update()
    {
        if (this.PlaybackState != previousState)
        {
            this.previousState = this.PlaybackState;
            this.playbackState.OnNext(this.PlaybackState);
        }

        if (this.PlaybackState == PlaybackState.Playing)
        {
            this.UpdateCurrentPlaybackPosition();
        }
    }

    /// <summary>
    /// Each Playing frame adds a fixed 2 seconds, whatever the frame time, and the reported
    /// position runs 50 ms ahead of the in-air one; after three frames the in-air position is 6 s
    /// and the reported one 6.05 s.
    /// </summary>
    private void UpdateCurrentPlaybackPosition()
    {
        this.CurrentPlaybackPositionInAir = this.CurrentPlaybackPositionInAir.Add(TimeSpan.FromSeconds(2));
        this.CurrentPlaybackPosition = this.CurrentPlaybackPositionInAir.Add(TimeSpan.FromMilliseconds(50));
    }

    public IObservable<TimeSpan> PlayheadJumped
    {
        get { return this.playheadJumped; }
    }

    public IObservable<PlaybackState> PlaybackStates =>
        this.playbackState;

    public TimeSpan CurrentPlaybackPosition { get; private set; }
    public TimeSpan CurrentPlaybackPositionInAir { get; private set; }

    public PlaybackState PlaybackState {
        get
        {
            // The state is Playing up to and including SongLength. With SongLength at 5 s the
            // in-air position goes 0, 2, 4 and 6 s; at 6 s the state becomes ReachedEnd and the
            // position stops moving.
            return CurrentPlaybackPositionInAir <= SongLength ? PlaybackState.Playing : PlaybackState.ReachedEnd;
        }
    }

    public double PlaybackSpeed
    {
        get { return 1.0; }
    }

    public double PlaybackSpeedInverse => 1 / this.PlaybackSpeed;

    public TimeRange? PlaybackLoopRange => null;

    public TimeSpan SongLength { get; set; }
}
