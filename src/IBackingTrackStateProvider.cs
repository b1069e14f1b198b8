/*
 * Describes what a backing-track player exposes to other code: playback position, speed and its
 * inverse, an optional loop range, song length and the current state, plus streams that report
 * state changes and playhead jumps.
 */
using System;
using UniRx;

public interface IBackingTrackStateProvider
{
    IObservable<TimeSpan> PlayheadJumped { get; }

    TimeSpan CurrentPlaybackPosition { get; }

    TimeSpan CurrentPlaybackPositionInAir { get; }

    PlaybackState PlaybackState { get; }

    double PlaybackSpeed { get; }

    double PlaybackSpeedInverse { get; }

    TimeRange? PlaybackLoopRange { get; }

    TimeSpan SongLength { get; }

    IObservable<PlaybackState> PlaybackStates { get; }
}
