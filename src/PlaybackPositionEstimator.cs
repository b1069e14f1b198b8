#region Usings

using System;
using UnityEngine;
using Privaren.Utilities;

#endregion

/// <summary>
/// For practical playback applications, provides a near linear extrapolation to playback position.
/// Use this if you want the playhead to appear smooth and look good,
/// especially when playing on a device that doesn't have 60 Hz refresh rate.
/// </summary>
public class PlaybackPositionExtrapolator
{
    private readonly IPlaybackSource _playbackSource;
    private PlaybackPositionEstimate? _latestEstimate;

    public PlaybackPositionExtrapolator(IPlaybackSource playbackSource)
    {
        _playbackSource = playbackSource;
        Reset();
    }

    public void Reset()
    {
        _latestEstimate = _playbackSource.LatestPositionEstimate;
    }

    /// <summary>
    /// Caller should already have applied any global latency correction,
    /// this only projects forward the local playback position estimate.
    /// As such the return value may be negative if PlaybackSpeed is negative.
    /// </summary>
    public TimeSpan? CalculatePositionEstimate()
    {
        PlaybackPositionEstimate? latestEstimateFromSource = _playbackSource.LatestPositionEstimate;
        // When not playing, the source value is returned without extrapolating, and the cached
        // estimate is not updated.
        if (_playbackSource.PlaybackState != PlaybackState.Playing)
        {
            return latestEstimateFromSource?.PlaybackPosition;
        }

        // A null from the source keeps the last cached estimate for extrapolation.
        if (latestEstimateFromSource.HasValue)
        {
            _latestEstimate = latestEstimateFromSource;
        }
        return _latestEstimate.HasValue ? ExtrapolateToNow(_latestEstimate.Value) : (TimeSpan?)null;
    }

    private TimeSpan ExtrapolateToNow(PlaybackPositionEstimate estimate)
    {
        DSPTime now = DSPTime.Now;
        // Negative speeds extrapolate backwards.
        TimeSpan timeLag = TimeExtensions.ScaleBy(now - estimate.TimeSampled, _playbackSource.PlaybackSpeed);
        return estimate.PlaybackPosition + timeLag;
    }
}

/// <summary>
/// This class performs more extrapolation and smoothing of playback position than
/// the base <see cref="PlaybackPositionExtrapolator"/> which this class is based on.
/// In addition to all the weaknesses mentioned there, this class is also
/// vulnerable to <a href="https://en.wikipedia.org/wiki/Clock_drift">clock drift</a>
/// and measurement uncertainties on repeat calls.
/// </summary>
public class PlaybackPositionSmoother
{
    private readonly IPlaybackSource _playbackSource;
    private readonly PlaybackPositionExtrapolator _playbackPositionExtrapolator;
    private PlaybackPositionEstimate? _latestEstimate;

    /// <summary>
    /// Estimated difference between what the audio pipeline is actively
    /// returning and the actual sample position of the audio output.
    /// </summary>
    private TimeSpan _totalFineAdjustment;

    public PlaybackPositionSmoother(IPlaybackSource playbackSource)
    {
        _playbackSource = playbackSource;
        _playbackPositionExtrapolator = new PlaybackPositionExtrapolator(playbackSource);
        Reset();
    }

    public void Reset()
    {
        _latestEstimate = _playbackSource.LatestPositionEstimate;
        _playbackPositionExtrapolator.Reset();
        _totalFineAdjustment = TimeSpan.Zero;
    }

    /// <summary>
    /// <see cref="PlaybackPositionExtrapolator.CalculatePositionEstimate"/> but also
    /// combines latest target with the previous estimate and counteracts overshooting.
    /// </summary>
    public TimeSpan? CalculatePositionEstimate()
    {
        TimeSpan? target = _playbackPositionExtrapolator.CalculatePositionEstimate();
        if (target != null)
        {
            // The first valid target is accepted as it is. After that, each frame moves by
            // smoothed steps toward the target.
            _latestEstimate = _latestEstimate != null
                ? AdjustTargetToWhereWeShouldBe(_latestEstimate.Value, target.Value)
                : new PlaybackPositionEstimate(target.Value, DSPTime.Now);
        }
        else
        {
            // Losing the target drops the history, so the next target is taken as it is, with no
            // smoothing.
            _latestEstimate = null;
        }
        return _latestEstimate?.PlaybackPosition;
    }

    private PlaybackPositionEstimate AdjustTargetToWhereWeShouldBe(
        PlaybackPositionEstimate previousPositionEstimate,
        TimeSpan positionEstimateTarget)
    {
        // Need to guard this with a check, because when we're stopped
        // it'll just cause the playhead position to change randomly
        // because the smoothDeltaTime will be zero.
        // Remember that CalculatePositionEstimate is called in Update(),
        // which means it's called even when the main thread frame loop is paused.
        double speed = _playbackSource.PlaybackState == PlaybackState.Playing
            ? _playbackSource.PlaybackSpeed
            : 0.0;

        // Main reason we want deltaTime to be smoothed more than
        // smoothDeltaTime with a window of one frame is that rendering stutters
        // would otherwise cause difficult to notice position jumps.
        // The idea is that after N Update() calls (which means N new frames are rendered
        // in the GPU), the playback position should have advanced by a time duration
        // very close to N * 1/fps, assuming constant relative frame rate and absence
        // of extreme phenomena. As such averaging through Update calls is how
        // the rendering should ensure continuous smooth movement. As opposed to
        // using exact time facilities which would show a flurry of sub-frame jitter and games
        // usually drop more than one frame at a time when lagging.
        TimeSpan positionAutomaticDelta = TimeExtensions.SecondsToTimeSpan(Time.smoothDeltaTime * speed);

        // Extrapolate to actual no-correction estimate where we should be
        // to have gone at the correct rate since the last previous estimate update.
        TimeSpan positionNextTheoreticalEstimate =
            previousPositionEstimate.PlaybackPosition + positionAutomaticDelta;

        // A continuously streaming time distance estimate of our error to the intended playhead position.
        TimeSpan positionDelta = positionEstimateTarget - positionNextTheoreticalEstimate;

        // Gives the average error from the target playback position estimate
        // so far, assuming it's been reading steadily across time.
        // By virtue of (this) + (corrective adjustment fraction) being less than
        // what any one single estimate is, the playhead position should be decently smooth even when
        // the underlying system estimate deviates from the actual sample position.
        // When switching to a new target drastically, we may have a single frame of overshooting,
        // in case we moved backwards (total delta and actual delta have opposite sign).
        // If forward, we may end up losing a handful of frames' position in one jump.
        _totalFineAdjustment = TimeExtensions.Average(_totalFineAdjustment, positionDelta, 0.5);

        // Compose the value for playhead position
        // which would have been our best estimate so far
        // plus a fixed fraction of accumulated (in-margin) extra error.
        TimeSpan smoothedPosition = positionAutomaticDelta + _totalFineAdjustment.ScaleBy(0.1);

        // Generate a new position estimate that would return
        // the optimistically smooth version of the target we received.
        TimeSpan newEstimate = previousPositionEstimate.PlaybackPosition + smoothedPosition;
        return new PlaybackPositionEstimate(newEstimate, DSPTime.Now);
    }
}
