/*
 * Groups the evaluator events that fall inside a score region and, for strumming regions, scores
 * them by chord as results arrive. Create picks the region's events and builds the subclass for
 * the region type. The base constructor then points each event's Allocator back at that object.
 * AddResultAndCheckSuccess is called for each evaluated event; it finishes pending events through
 * the helper and marks the region finished once the outcome is known.
 */
using System.Collections.Generic;
using UnityEngine;
using Privaren.Utilities;
using Drasaren.WelEvaluator;
using Drasaren.VectorToolsAPI;
using MusicScore;
using System;

abstract class ScoreRegionEvaluationData : ITimed
{
    protected ScoreRegionEvaluationData(
        ScoreRegion region,
        List<EvaluatorEvent> events)
    {
        _region = region;
        _events = events;
        foreach (var ee in events)
        {
            ee.Allocator = this;
        }
    }
    public static YLog Log = new YLog("ScoreRegionEvaluationData", YLog.Level.Debug);

    public static ScoreRegionEvaluationData Create(
        ScoreRegion region,
        IList<EvaluatorEvent> evs)
    {
        // Events must be sorted by onset: searching after the region start gives the first
        // candidate. The region is rejected with null unless that event's onset lies inside it.
        var index = TimedSearch.FindIndexByStartWithStrategy(evs, region.Time.Start, ListExtensions.Strategy.SearchAfter);

        if (!(index.HasValue && Range.Contains(region.Time, evs[index.Value].OnsetTime)))
        {
            Log.Warning("Chord area contains no events.");
            return null;
        }

        var events = new List<EvaluatorEvent>();
        // Collects consecutive events from there and stops at the first onset outside the region.
        for (var i = index.Value; i < evs.Count; ++i)
        {
            var e = evs[i];
            if (Range.Contains(region.Time, e.OnsetTime))
                events.Add(e);
            else
                break;
        }


        switch (region.RegionType)
        {
            case ScoreRegionType.Strumming:
                return new ScoreStrummingRegionEvaluationData(region, events, index.Value);

            // Any region type other than Strumming gets chord chart data.
            case ScoreRegionType.ChordChart:
            default:
                return new ChordChartRegionEvaluationData(region, events);
        }
    }
    readonly ScoreRegion _region;
    protected readonly List<EvaluatorEvent> _events;
    TimeRange ITimed.Time { get { return _region.Time; } }
    protected bool Finished { get; set; }

    protected bool Succeeded { set { _success = value; } }
    bool _success;
}

class ScoreStrummingRegionEvaluationData : ScoreRegionEvaluationData
{
    public ScoreStrummingRegionEvaluationData(ScoreRegion region,
                List<EvaluatorEvent> events,
                int scoreRegionStartIndex)
    : base(region, events)
    {
        _scoreRegionStartIndex = scoreRegionStartIndex;
    }

    readonly int _scoreRegionStartIndex;

    //temporary structure for computing best chord match
    static readonly float[] _maximumChromaDuringChordChartChord = new float[6];
    /// <summary>
    /// When true, the backward walk stops at a held-over event instead of skipping it.
    /// </summary>
    internal static bool usePrevEventToStop = false;
    public void AddResultAndCheckSuccess(EvaluatorEvent ev, ChordChartEvaluator.StrummingAreaHelper helper)
    {
        // The search runs over the region's own events, so arrivalIndex counts from 0 within the
        // region.
        var arrival = TimedSearch.FindIndexByStartWithStrategy(_events, ev.OnsetTime, ListExtensions.Strategy.SearchBefore);
        if (!arrival.HasValue)
        {
            throw new System.InvalidOperationException("Trying to evaluate event from wrong strumming region!");
        }

        // The buffer is static and shared by every instance, so each call rebuilds it before
        // folding.
        VectorAPI.FillWithValue(_maximumChromaDuringChordChartChord.Slice(0, 6), 1, 0);

        var canBeFinalMusicVariationChange = false;

        var arrivalIndex = arrival.Value;
        // Walks back from the arrived event, including it, and keeps each string's strongest
        // chroma until it reaches the first event that already matched its chord. Reaching such an
        // event sets canBeFinalMusicVariationChange.
        for (var i = arrivalIndex; i >= 0; --i)
        {
            var curEv = _events[i];
            if (curEv.IsPrevEvent)
            {
                if (usePrevEventToStop)
                    break;
                continue;
            }

            if (curEv.MatchesChord)
            {
                canBeFinalMusicVariationChange = true;
                break;
            }

            for (var j = 0; j < 6; j++)
            {
                _maximumChromaDuringChordChartChord[j] =
                    Math.Max(_maximumChromaDuringChordChartChord[j], curEv.Chroma[j]);
            }
        }

        for (var i = arrivalIndex; i >= 0; --i)
        {
            var _ev = _events[i];
            // Offsets the region index by the region's first index in the whole event list.
            var indexInMusic = _scoreRegionStartIndex + i;

            if (_ev.Status != ExEventEvaluationStatus.timingEvaluated)
                continue;

            // Only the arrived event itself is finished without updating the current position.
            var isNotInPlace = !(i == arrivalIndex);

            if (canBeFinalMusicVariationChange)
            {
                helper.FinishEvaluationAndQueueEventEvaluated(
                    _ev, indexInMusic, success: true, updateCurrentPos: isNotInPlace);
                continue;
            }

            var targetChroma = _ev.TargetChroma;

            var fScore = helper.ComputeChordScore(_maximumChromaDuringChordChartChord, targetChroma);

            // Without a matched event behind it, an event passes when its chord score against the
            // folded chroma reaches 70. Below that it fails only once the region's last event has
            // arrived; otherwise it stays pending.
            if (fScore >= 70.0f)
            {
                helper.FinishEvaluationAndQueueEventEvaluated(
                    _ev, indexInMusic, success: true, updateCurrentPos: isNotInPlace);
            }
            else if (arrivalIndex == _events.Count - 1)
            {
                helper.FinishEvaluationAndQueueEventEvaluated(
                    _ev, indexInMusic,
                    success: false,
                    updateCurrentPos: isNotInPlace);
            }
        }

        // The region finishes only once. It succeeds when the arrived event matches its chord,
        // fails when the last event arrives without a match, and otherwise stays open.
        if (!Finished)
        {
            bool? success = null;
            if (ev.MatchesChord)
            {
                success = true;
            }
            else if (arrivalIndex == _events.Count - 1)
            {
                success = false;
            }

            if (success != null)
            {
                Finished = true;
                Succeeded = success.Value;
            }
        }
    }
}

class ChordChartRegionEvaluationData : ScoreRegionEvaluationData
{
    public ChordChartRegionEvaluationData(
        ScoreRegion region,
        List<EvaluatorEvent> events) : base(region, events)
    {
    }
}

public struct EvaluationResetArgs
{
    public readonly ExerciseEvent Event;

    public EvaluationResetArgs(ExerciseEvent evt)
    {
        this.Event = evt;
    }
}
