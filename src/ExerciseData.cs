/*
 * Bundles one exercise of a score: its copied event list, tuning, annotations, time grid, sections
 * and regions, plus per-part and per-phrase summaries derived once in the constructor. The
 * constructor assigns fields in a set order because PartInfo and PhraseInfo call back into the
 * half-built object to search the event list and read TimeSections. After construction, callers
 * read the data through the indexer, the time searches, the part lookups and the cursors, and each
 * of these works over the same private event list or the score regions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using JetBrains.Annotations;

using MusicScore;

using UnityEngine;

using Privaren.Utilities;

public class ExerciseData
{
    public readonly Score Score;
    public readonly int ExerciseTrackId;
    public readonly Instrument Instrument;
    public readonly IGpLyrics GpLyrics;
    public readonly ReadOnlyCollection<ExerciseEvent> ReadOnlyEvents;
    /// <summary>
    /// Private copy of the events made in the constructor; ReadOnlyEvents, EnumerateEvents, the
    /// indexer and the event cursors all expose this same list.
    /// </summary>
    [NotNull] private readonly List<ExerciseEvent> _events;

    public readonly SByte[] TuningNotes;

    public readonly List<ExerciseAnnotation> Annotations; //event annotations, f.ex /startphrase

    public readonly ScoreTimeGrid TimeGrid;
    public readonly TempoTrack TempoTrack;
    public readonly List<MusicScoreTimeSection> TimeSections;
    public readonly List<PhraseInfo> Phrases;
    public readonly List<PartInfo> PartsInfo;
    public readonly List<ScoreRegion> ScoreRegions;

    public readonly TimeRange PartsRange;

    [CanBeNull] public readonly int? Staff;

    public readonly int StringCount;

    public ExerciseData(
        [NotNull] Score score,
        int exerciseTrackId,
        IEnumerable<int> partIds,
        Instrument instrument,
        [NotNull] SByte[] tuningNotes,
        IEnumerable<ExerciseEvent> events,
        [CanBeNull] List<ExerciseAnnotation> annotations,
        [NotNull] ScoreTimeGrid timeGrid,
        [NotNull] List<MusicScoreTimeSection> timeSections,
        [NotNull] List<TimeRange> partsTimeRange,
        [CanBeNull] List<ScoreRegion> scoreRegions,
        [CanBeNull] int? staff = null,
        [CanBeNull] IGpLyrics gpLyrics = null)
    {
        Score = score;
        ExerciseTrackId = exerciseTrackId;
        Instrument = instrument;
        TuningNotes = tuningNotes;
        // This must be set before PartsInfo is built, because the PartInfo and PhraseInfo
        // constructors search _events; TimeSections must likewise come first because each PartInfo
        // indexes it by part id.
        _events = new List<ExerciseEvent>(events);
        ReadOnlyEvents = _events.AsReadOnly();
        Annotations = annotations;
        TimeGrid = timeGrid;
        TimeSections = timeSections;
        PartsInfo = partsTimeRange.ZipWith(partIds, (range, id) => new PartInfo(this, id, range)).ToList();
        // Min and Max throw on an empty sequence, so at least one part range is required; with
        // parts at 2–5s and 8–12s the result is 2–12s.
        PartsRange = TimeRange.FromStartAndEnd(PartsInfo.Min(i => i.Range.Start), PartsInfo.Max(i => i.Range.End));

        int phraseId = 0;
        TimeSpan phraseStart = TimeSpan.Zero;
        Phrases = new List<PhraseInfo>();
        // phraseStart doubles as the open-phrase flag: zero means no phrase is open. An end marker
        // without an earlier nonzero start adds nothing, and a second start overwrites the first.
        // Example: /startphrase at 2s then /endphrase at 5s gives phrase 1 over 2–5s.
        foreach (ExerciseAnnotation annotation in Annotations ?? Enumerable.Empty<ExerciseAnnotation>())
        {
            if (annotation.Annotation.StartsWith("/startphrase"))
                phraseStart = annotation.Time;
            else if (annotation.Annotation.StartsWith("/endphrase") && phraseStart > TimeSpan.Zero)
            {
                phraseId++;
                Phrases.Add(new PhraseInfo(this, phraseId, TimeRange.FromStartAndEnd(phraseStart,
                    annotation.Time)));
                phraseStart = TimeSpan.Zero;
            }
        }
        ScoreRegions = scoreRegions;

        Staff = staff;

        GpLyrics = gpLyrics;

        TempoTrack =
            TempoTrack.CreateTempoTrack(score.Parts[exerciseTrackId].Measures.OfType<ITimeSignature>().ToList(),
                timeGrid);

        var first = _events.FirstOrDefault();
        // An empty event list leaves StringCount at 0; otherwise the value comes from the first
        // event only.
        StringCount = first != null ? first.StringCount : 0;
    }

    public bool IsEmpty => _events.Count == 0;

    public IEnumerable<ExerciseEvent> EnumerateEvents()
    {
        return _events;
    }

    public TimedCursor<ExerciseEvent> CreateEventCursor()
    {
        return new TimedCursor<ExerciseEvent>(_events);
    }

    public TimedRangeCursor<ExerciseEvent> CreateEventRangeCursor(TimedRangeCursor<ExerciseEvent>.IObserver observer)
    {
        return new TimedRangeCursor<ExerciseEvent>(_events, observer);
    }

    public TimedRangeCursor<ScoreRegion> CreateRegionRangeCursor(TimedRangeCursor<ScoreRegion>.IObserver observer)
    {
        return new TimedRangeCursor<ScoreRegion>(ScoreRegions, observer);
    }

    public ExerciseEvent this[int i]
    {
        get { return _events[i]; }
    }

    public ExerciseEvent FindFirstEventAtOrAfter(TimeSpan time)
    {
        return TimedSearch.FindByStartWithStrategy(_events, time, ListExtensions.Strategy.Floor);
    }

    public ExerciseEvent FindLastEventAtOrBefore(TimeSpan time)
    {
        return TimedSearch.FindByStartWithStrategy(_events, time, ListExtensions.Strategy.Lower);
    }

    public PartInfo PartInfoById(int id)
    {
        // Linear scan: on duplicate ids the first match wins, and null is returned when no part
        // matches.
        for (int i = 0; i < PartsInfo.Count; i++)
        {
            if (PartsInfo[i].PartId == id)
                return PartsInfo[i];
        }
        return null;
    }
    
    public PartInfo NearestPartTo(TimeSpan time)
    {
        if (PartsInfo.Count == 0)
            return null;
        foreach (PartInfo partInfo in PartsInfo)
        {
            if (partInfo.Range.Contains(time))
                return partInfo;
        }
        // No part contains the time, so a time before the first part's start gives the first part,
        // and any other time gives the last part. With parts at 0–10s and 20–30s, a time of 15s
        // returns the 20–30s part.
        if (time < PartsInfo[0].Range.Start)
            return PartsInfo[0];
        return PartsInfo[PartsInfo.Count - 1];
    }

    public class PartInfo
    {
        public readonly int PartId;
        public readonly TimeRange Range;
        public readonly MusicScoreTimeSection TimeSection;
        public readonly int EventCount;
        /// <summary>The part's events that are played (meta events left out).</summary>
        public readonly int NonMetaEventCount;
        public readonly ExerciseEvent FirstEvent;
        public readonly ExerciseEvent LastEvent;

        internal PartInfo(ExerciseData md, int partId, TimeRange range)
        {
            PartId = partId;
            Range = range;
            ExerciseEvent evt = md.FindFirstEventAtOrAfter(range.Start);
            FirstEvent = evt;
            // Walks the NextEvent chain while onsets stay below the range end, so the end is
            // exclusive. For a range of 0–4s and onsets at 1, 3 and 4s, EventCount is 2 and
            // LastEvent is the 3s event; LastEvent stays null if the loop never runs.
            for (; evt != null && evt.Onset < range.End; evt = evt.NextEvent)
            {
                EventCount++;
                if (!Drasaren.WelEvaluator.ExerciseEventTypeExtensions.IsMetaEvent(evt.Type))
                    NonMetaEventCount++;
                LastEvent = evt;
            }
            // partId is used as an index into TimeSections, so every id must be a valid position
            // in that list.
            TimeSection = md.TimeSections[partId];
        }
    }

    public class PhraseInfo
    {
        public readonly int PhraseId;
        public readonly TimeRange Range;
        public readonly ExerciseEvent FirstEvent;
        public readonly ExerciseEvent LastEvent;

        internal PhraseInfo(ExerciseData md, int phraseId, TimeRange range)
        {
            PhraseId = phraseId;
            Range = range;
            FirstEvent = md.FindFirstEventAtOrAfter(range.Start);
            LastEvent = md.FindLastEventAtOrBefore(range.End);
        }
    }
}
