/*
 * Holds a guitar-style tablature and converts it to and from MusicXML score parts. The tablature
 * has measures, timed tab events made of string-and-fret notes, and tempo changes, all on one grid
 * of TicksPerQuarter ticks per quarter note. ConvertFromPart builds a tab from a parsed part in a
 * fixed order: measures come first so their start ticks exist, then tempos, notes and harmonies
 * are placed against those starts. The editing methods insert events while trimming or dropping
 * events that clash in time and strings, and they add, insert or remove measures while shifting
 * events and tempos to match. Most methods rely on UpdateMeasureStartTicks having run after
 * measures change, and several rely on TabEvents being sorted by onset.
 */
using System;
using System.Collections.Generic;
using IntervalTree;
using System.Linq;
using MusicXMLUtils;
using MusicXMLUtils.Structure;
using Ionic.Zip;
using Newtonsoft.Json;

namespace MusicScore
{
    /// <summary>
    /// Mutable state: TabEvents and TabMeasures are public lists, so code that edits them directly
    /// must itself call UpdateMeasureStartTicks and SortTabEventsByOnsetTick before using the
    /// methods that depend on them.
    /// </summary>
    public class MusicScoreTab
    {
        /// <summary>
        /// Written into the MusicXML part name; the constructor replaces a null or empty name with
        /// a fixed default.
        /// </summary>
        private readonly string _partName;

        /// <summary>
        /// Starts with no measures, events or tempo changes. Many editing methods call
        /// TabMeasures.Last(), so at least one measure has to be added before they are used.
        /// </summary>
        public MusicScoreTab(int ticksPerQuarter, StringTuning tuning, string partName)
        {
            TicksPerQuarter = ticksPerQuarter;
            Tuning = tuning;
            TabMeasures = new List<TabMeasure>();
            TabEvents = new List<TabEvent>();
            TempoChanges = new List<MusicChangeEvent<Tempo>>();
            _partName = string.IsNullOrEmpty(partName) ? "Part name" : partName;
        }

        /// <summary>
        /// Set only when converting from a part, and written back as the part's score instrument.
        /// </summary>
        private ScoreInstrument ScoreInstrument { get; set; }

        public MidiInstrument MidiInstrument { get; set; }

        public StringTuning Tuning { get; private set; }

        /// <summary>
        /// Resolution of every tick value in this tab: onsets, durations, measure starts and tempo
        /// onsets. It is also written out as the MusicXML divisions.
        /// </summary>
        public int TicksPerQuarter { get; private set; }

        /// <summary>
        /// Not kept sorted on insert, because Insert appends; methods that need onset order sort
        /// the list first.
        /// </summary>
        public List<TabEvent> TabEvents { get; set; }

        public List<TabMeasure> TabMeasures { get; set; }
        /// <summary>
        /// Tempo changes at absolute tab ticks. CreateScorePartwisePartMeasures adds 120 BPM at
        /// tick 0 when the list is empty, and sorts it.
        /// </summary>
        public List<MusicChangeEvent<Tempo>> TempoChanges { get; private set; }

        /// <summary>
        /// PitchClass accepts any octave of the target (equal MIDI number modulo 12); MidiNote
        /// needs the exact MIDI number.
        /// </summary>
        public enum LowestNoteMatchingParameter { PitchClass, MidiNote };

        /// <summary>
        /// Lays the measures end to end from tick 0, so each start is the sum of the earlier
        /// measures' durations. Example: measures lasting 1920 and 1440 ticks, followed by a third,
        /// get starts 0, 1920 and 3360.
        /// </summary>
        public void UpdateMeasureStartTicks()
        {
            var measureStart = 0;
            foreach (var measure in TabMeasures)
            {
                measure.MeasureStartTick = measureStart;
                measureStart += measure.Time.GetMeasureDurationInTicks(TicksPerQuarter);
            }
        }
        /// <summary>
        /// Example: with 480 ticks per quarter, tick 720 gives 1.5 beats.
        /// </summary>
        public double TicksToQuarterNoteBeats(int tick)
        {
            return (double)tick / TicksPerQuarter;
        }
        /// <summary>
        /// Appends copies of the last measure's time signature until the last measure ends at or
        /// after the latest event end. When events exist, TabMeasures must not be empty.
        /// </summary>
        public void AddMeasuresUntilTabEventsFit()
        {
            if (TabEvents.Count < 1) return;
            var tabMaxTick = TabEvents.Max(te => te.EndTick);
            var safety = 0;
            // The counter ends the loop after 1000 additions, even when a zero-length measure
            // never moves the end tick forward.
            while (tabMaxTick > TabMeasures.Last().GetMeasureEndTick(TicksPerQuarter) && safety < 1000)
            {
                TabMeasures.Add(new TabMeasure(TabMeasures.Last().Time));
                // Recomputed on every pass so the new measure has its start tick before the loop
                // condition reads its end.
                UpdateMeasureStartTicks();
                safety++;
            }
        }

        /// <summary>
        /// Fits the measures to the analysed audio: recomputes the measure start ticks and appends
        /// copies of the last measure until the measures reach the end of the audio on the time grid
        /// (whose beats are quarter notes). Returns how many measures were appended.
        /// </summary>
        public int RecalculateMeasureStartTicksForTabMeasureLength(TimeSpan analysisLength, MusicScoreTimeGrid timeGrid)
        {
            UpdateMeasureStartTicks();
            var added = 0;
            // The last measure's end tick is converted to quarter-note beats and then to audio
            // time on the grid. Measures are appended while that time is still short of the
            // analysed length, up to 1000 of them. With no measures, nothing is appended.
            while (TabMeasures.Count > 0 && added < 1000 &&
                   timeGrid.GetAudioTimeForRolledOutBeatTime(TicksToQuarterNoteBeats(TabMeasures.Last().GetMeasureEndTick(TicksPerQuarter))) < analysisLength)
            {
                TabMeasures.Add(new TabMeasure(TabMeasures.Last().Time));
                UpdateMeasureStartTicks();
                added++;
            }
            return added;
        }

        /// <summary>
        /// Removes the measures that start at or after the end of the analysed audio (keeping the
        /// first measure), with the tab events and tempo changes in them; events reaching into the
        /// removed measures are shortened.
        /// </summary>
        public void CleanupMeasuresPastAudioAnalysisLength(TimeSpan analysisLength, MusicScoreTimeGrid timeGrid)
        {
            UpdateMeasureStartTicks();
            // Index of the first measure whose start maps to an audio time at or past the end, or
            // -1 when no measure does.
            var firstPast = TabMeasures.FindIndex(measure =>
                timeGrid.GetAudioTimeForRolledOutBeatTime(TicksToQuarterNoteBeats(measure.MeasureStartTick)) >= analysisLength);
            // Both -1 and 0 leave the tab unchanged, so the first measure is never removed.
            if (firstPast <= 0)
            {
                return;
            }
            // Everything at or after this tick is dropped: events and tempos starting there are
            // deleted, and ShortenFromEnd is applied to every remaining event with this tick.
            var cutTick = TabMeasures[firstPast].MeasureStartTick;
            TabMeasures.RemoveRange(firstPast, TabMeasures.Count - firstPast);
            TabEvents.RemoveAll(tabEvent => tabEvent.OnsetTick >= cutTick);
            foreach (var tabEvent in TabEvents)
            {
                tabEvent.ShortenFromEnd(cutTick);
            }
            TempoChanges.RemoveAll(tempo => tempo.OnsetTick >= cutTick);
        }

        /// <summary>
        /// Appends without overlap checks or clipping to the measures, unlike InsertAndOverride.
        /// </summary>
        public void Insert(TabEvent itemToInsert)
        {
            TabEvents.Add(itemToInsert);
        }
        /// <summary>
        /// Items are inserted one at a time, so a later item overrides earlier ones wherever they
        /// clash.
        /// </summary>
        public void InsertAndOverride(IEnumerable<TabEvent> itemsToInsert)
        {
            foreach (var tabEvent in itemsToInsert)
            {
                InsertAndOverride(tabEvent);
            }
        }
        /// <summary>
        /// Conflicts are resolved before the bounds check, so existing events can be trimmed or
        /// removed even when the new event is then dropped for lying past the last measure. At
        /// least one measure must exist.
        /// </summary>
        public void InsertAndOverride(TabEvent itemToInsert)
        {
            OverrideTimeAndStringsConflictingItems(itemToInsert);

            // The chord pass of the override step may have set the new event's duration to zero;
            // in that case the event is not added.
            if (itemToInsert.Duration <= 0) return;
            var tabEndTick = TabMeasures.Last().GetMeasureEndTick(TicksPerQuarter);

            // An event starting at or after the end of the last measure is dropped, and one
            // running past that end is clipped. Example: if the last measure ends at 3840, an
            // event from 3600 to 4080 is cut to end at 3840.
            if (itemToInsert.OnsetTick < tabEndTick)
            {
                if (itemToInsert.EndTick > tabEndTick)
                {
                    itemToInsert.ShortenFromEnd(tabEndTick);
                }

                if (itemToInsert.Duration > 0)
                {
                    Insert(itemToInsert);
                }
            }
        }
        /// <summary>
        /// Works in two passes. First, the new event wins over events that share both time and
        /// strings: an event it fully covers is zeroed and removed, one it starts at or before and
        /// ends inside is trimmed to start at its end, and one it starts after is cut to end at its
        /// onset. Second, only when either side is a chord, time overlap alone counts and the
        /// existing event wins, trimming or zeroing the new one instead.
        /// </summary>
        private void OverrideTimeAndStringsConflictingItems(TabEvent itemToInsert)
        {
            var overlappingItemsTimeAndStrings = GetOverLappingTabEvents(itemToInsert);
            for (var i = 0; i < overlappingItemsTimeAndStrings.Count; i++)
            {
                var overlappingItem = overlappingItemsTimeAndStrings[i];
                // Example: a new event from 0 to 960 on a string against an existing one from 480
                // to 960 on the same string. The new one starts earlier and ends at the same tick,
                // so the existing event is removed.
                if (IsContainingWithTimeAndStrings(itemToInsert, overlappingItem))
                {
                    overlappingItem.Duration = 0;
                    Remove(overlappingItem);
                    continue;
                }

                if (IsOverlappingStartTimeAndStrings(itemToInsert, overlappingItem))
                {
                    overlappingItem.ShortenFromStart(itemToInsert.EndTick);
                    continue;
                }

                // Example: an existing event from 0 to 960 and a new one from 480 to 1440 on the
                // same string. The new one starts later, so the existing event is cut to end at
                // 480.
                if (IsOverlappingEndTimeAndStrings(itemToInsert, overlappingItem))
                {
                    overlappingItem.ShortenFromEnd(itemToInsert.OnsetTick);
                }
            }

            // Candidates are gathered after the first pass. Events removed there are not seen, and
            // trimmed ones are tested with their new times.
            var overLappingItemsTime = GetOverLappingTabEventsTimeWise(itemToInsert);
            foreach (var overlappingItem in overLappingItemsTime)
            {
                // Two single-note events may overlap in time on different strings; only a chord on
                // either side blocks the other by time alone.
                if (!overlappingItem.IsChord && !itemToInsert.IsChord) continue;

                if (IsContainingWithTimeAndStrings(overlappingItem, itemToInsert, OverlapParameter.Time))
                {
                    // When the new event is not in TabEvents yet, Remove finds nothing; the zero
                    // duration is what makes InsertAndOverride skip it.
                    itemToInsert.Duration = 0;
                    Remove(itemToInsert);
                    continue;
                }

                if (IsOverlappingStartTimeAndStrings(overlappingItem, itemToInsert, OverlapParameter.Time))
                {
                    itemToInsert.ShortenFromStart(overlappingItem.EndTick);
                    continue;
                }

                if (IsOverlappingEndTimeAndStrings(overlappingItem, itemToInsert, OverlapParameter.Time))
                {
                    itemToInsert.ShortenFromEnd(overlappingItem.OnsetTick);
                }
            }
        }
        /// <summary>
        /// Inserts each event in turn through InsertAndOverride, exactly like the enumerable
        /// overload.
        /// </summary>
        public void InsertEventsAndOverride(IEnumerable<TabEvent> tabEvents)
        {
            foreach (var tabEvent in tabEvents)
            {
                InsertAndOverride(tabEvent);
            }
        }

        /// <summary>
        /// Existing events that overlap item in both time and strings, as
        /// IsOverlappingInTimeAndStrings decides.
        /// </summary>
        private List<TabEvent> GetOverLappingTabEvents(TabEvent item)
        {
            var result = new List<TabEvent>();
            var overlappingCandidates = FindOverlappingTabEvents(item);
            foreach (var otherItem in overlappingCandidates)
            {
                if (otherItem.IsOverlappingInTimeAndStrings(item))
                {
                    result.Add(otherItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Existing events that overlap item in time, whatever their strings.
        /// </summary>
        private List<TabEvent> GetOverLappingTabEventsTimeWise(TabEvent item)
        {
            var result = new List<TabEvent>();
            var overlappingCandidates = FindOverlappingTabEvents(item);
            foreach (var otherItem in overlappingCandidates)
            {
                if (otherItem.IsOverlappingInTime(item))
                {
                    result.Add(otherItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Every event except item itself, compared with Equals; the two callers do the overlap
        /// filtering.
        /// </summary>
        private List<TabEvent> FindOverlappingTabEvents(TabEvent tabEvent)
        {
            var overlappingCandidates = TabEvents.Where(te => !te.Equals(tabEvent)).ToList();
            return overlappingCandidates;
        }

        /// <summary>
        /// Chooses the test CheckOverlap uses: time and strings together, or time alone.
        /// </summary>
        private enum OverlapParameter { TimeAndStrings, Time };

        /// <summary>
        /// True when the two overlap under the chosen test and containment starts no later and ends
        /// no earlier than containee, so identical spans count as containing.
        /// </summary>
        private bool IsContainingWithTimeAndStrings(TabEvent containment, TabEvent containee, OverlapParameter overlapParameter = OverlapParameter.TimeAndStrings)
        {
            if (!CheckOverlap(containment, containee, overlapParameter)) return false;
            return (containment.IsStartingBefore(containee) || containment.IsStartingSameTime(containee))
                && (containment.IsEndingAfter(containee) || containment.IsEndingSameTime(containee));
        }

        /// <summary>
        /// True when the two overlap and containing starts no later than containee but ends first,
        /// so it covers containee's start.
        /// </summary>
        private bool IsOverlappingStartTimeAndStrings(TabEvent containing, TabEvent containee, OverlapParameter overlapParameter = OverlapParameter.TimeAndStrings)
        {
            if (!CheckOverlap(containing, containee, overlapParameter)) return false;
            return (containing.IsStartingBefore(containee) || containing.IsStartingSameTime(containee))
                && containing.IsEndingBefore(containee);
        }

        /// <summary>
        /// Any value other than Time falls back to the time-and-strings test.
        /// </summary>
        private bool CheckOverlap(TabEvent tabEvent, TabEvent otherItem, OverlapParameter overlapParameter = OverlapParameter.TimeAndStrings)
        {
            switch (overlapParameter)
            {
                case OverlapParameter.Time:
                    return tabEvent.IsOverlappingInTime(otherItem);
                case OverlapParameter.TimeAndStrings:
                default:
                    return tabEvent.IsOverlappingInTimeAndStrings(otherItem);
            }
        }

        /// <summary>
        /// Only onset order is tested here: once overlap is established, containing starting later
        /// means it covers containee's end.
        /// </summary>
        private bool IsOverlappingEndTimeAndStrings(TabEvent containing, TabEvent containee, OverlapParameter overlapParameter = OverlapParameter.TimeAndStrings)
        {
            if (!CheckOverlap(containing, containee, overlapParameter)) return false;
            return containing.IsStartingAfter(containee);
        }

        // Assumes containment
        public void Remove(TabEvent tabEvent)
        {
            // Removes the first match by Equals; an absent event leaves the list unchanged.
            TabEvents.Remove(tabEvent);
        }

        // Assumes existence
        public void Remove(TabMeasure tabMeasure)
        {
            // The duration is read before the measure is removed, because later events are pulled
            // back by it.
            var tabMeasureDuration = tabMeasure.GetMeasureDurationInTicks(TicksPerQuarter);
            // Events whose onset falls inside the measure are deleted outright, even if they run
            // on past it.
            TabEvents.RemoveAll(te => tabMeasure.DoesIncludeTick(te.OnsetTick, TicksPerQuarter));
            foreach (var tabEvent in TabEvents)
            {
                // An event from an earlier measure that reaches the removed measure is cut at that
                // measure's start, and events after it move back by its duration. Example:
                // removing a 1920-tick measure that starts at 1920 moves an event at 4000 to 2080.
                if (tabEvent.OnsetTick < tabMeasure.MeasureStartTick && tabEvent.EndTick >= tabMeasure.MeasureStartTick)
                {
                    tabEvent.ShortenFromEnd(tabMeasure.MeasureStartTick);
                }
                else if (tabEvent.OnsetTick > tabMeasure.MeasureStartTick)
                {
                    tabEvent.OnsetTick -= tabMeasureDuration;
                }
            }
            // Measure starts are recomputed so the later measures close the gap.
            TabMeasures.Remove(tabMeasure);
            UpdateMeasureStartTicks();
        }
        /// <summary>
        /// The result follows the order of tabMeasures, then of TabEvents. An event is listed once
        /// for each given measure that contains its onset.
        /// </summary>
        public List<TabEvent> GetTabEventsInMeasureRange(IEnumerable<TabMeasure> tabMeasures)
        {
            var result = new List<TabEvent>();
            foreach (var tabMeasure in tabMeasures)
            {
                foreach (var tabEvent in TabEvents)
                {
                    if (tabMeasure.DoesIncludeTick(tabEvent.OnsetTick, TicksPerQuarter))
                        result.Add(tabEvent);
                }
            }
            return result;
        }
        public void SortTabEventsByOnsetTick()
        {
            TabEvents.SortByOnsetTick();
        }

        /// <summary>
        /// Returns -1 when no measure contains the tick, for example a tick past the end of the
        /// last measure.
        /// </summary>
        public int FindMeasureIndexForTick(int tick)
        {
            return TabMeasures.FindIndex(tm => tm.DoesIncludeTick(tick, TicksPerQuarter));
        }

        /// <summary>
        /// A tick outside every measure appends the new measure at the end and moves nothing.
        /// Otherwise the new measure goes in front of the measure containing the tick, and measure
        /// starts are recomputed.
        /// </summary>
        public TabMeasure InsertNewMeasureOnTick(int tick, TimeSignature timeSignature)
        {
            var newMeasure = new TabMeasure(timeSignature);
            var index = FindMeasureIndexForTick(tick);
            if (index < 0)
            {
                TabMeasures.Add(newMeasure);
                UpdateMeasureStartTicks();
                return newMeasure;
            }
            TabMeasures.Insert(index, newMeasure);
            UpdateMeasureStartTicks();

            // Length of the inserted measure; later events and tempo changes are pushed back by
            // this amount.
            var measureDurationInTicks = newMeasure.Time.GetMeasureDurationInTicks(TicksPerQuarter);

            // Only tab events that begin at the new measure or later need to be moved
            for (var i = 0; i < TabEvents.Count; i++)
            {
                var tabEvent = TabEvents[i];
                if (tabEvent.OnsetTick >= tick)
                    tabEvent.OnsetTick += measureDurationInTicks;
            }

            // Tempo changes follow the same rule so they stay aligned with the notes.
            for (var i = 0; i < TempoChanges.Count; i++)
            {
                var tempo = TempoChanges[i];
                if (tempo.OnsetTick >= tick)
                    tempo.OnsetTick += measureDurationInTicks;
            }

            return newMeasure;
        }
        /// <summary>
        /// The copy is built from tabEvent's frets through the TabFrets constructor and appended
        /// without override checks.
        /// </summary>
        private TabEvent DuplicateToNewTimeAndDuration(TabEvent tabEvent, int newTick, int newDuration)
        {
            var newTabEvent = new TabEvent(newTick, newDuration, new TabFrets(tabEvent.Frets));
            Insert(newTabEvent);
            return newTabEvent;
        }
        /// <summary>
        /// Relocates only the first note of the event. It looks for a fretting with exactly the
        /// same MIDI pitch, starting from fret higherNoteMidiPitch on each string. If there is no
        /// match and that value is positive, the note moves to the lowest sounding string at the
        /// same pitch. With 0 and no match, nothing changes.
        /// </summary>
        public void MoveStringAndFretToPosition(TabEvent tabEvent, int higherNoteMidiPitch)
        {
            // First throws when the event has no notes.
            var first = tabEvent.Frets.Notes.First();
            var sf = GetLowestNotePossible(first.StringAndFret.ToMidi(Tuning), LowestNoteMatchingParameter.MidiNote, higherNoteMidiPitch);
            if (sf != null)
            {
                first.StringAndFret.StringIndex = sf.StringIndex;
                first.StringAndFret.Fret = sf.Fret;
            }
            else if (higherNoteMidiPitch > 0)
            {
                ChangeStringAndFretToNewString(first, Tuning.LowestSoundingStringIndex);
            }
        }

        /// <summary>
        /// Keeps the pitch: the new fret is the note's MIDI number minus the open note of the new
        /// string.
        /// </summary>
        private void ChangeStringAndFretToNewString(TabNote note, int newStringIndex)
        {
            var midiNote = note.StringAndFret.ToMidi(Tuning);
            note.StringAndFret.StringIndex = newStringIndex;
            note.StringAndFret.Fret = midiNote - Tuning.OpenStringMidiNotes[newStringIndex];
        }

        /// <summary>
        /// Tries strings from LowestSoundingStringIndex down to index 0, and on each string tries
        /// frets from lowerNoteRange upward. Returns the first match found, or null when no string
        /// matches.
        /// </summary>
        private StringAndFret GetLowestNotePossible(int midiTargetNote, LowestNoteMatchingParameter noteMatchingParameter, int lowerNoteRange = 0)
        {
            int? stringIndex = null;
            int? fret = null;

            for (var iS = Tuning.LowestSoundingStringIndex; iS >= 0; iS--)
            {
                var stringNote = Tuning.OpenStringMidiNotes[iS] + lowerNoteRange;
                var loopLimit = 60; // hard limit of 60 frets, i.e. 5 octaves
                if (iS > 0)
                {
                    // Limit loop not to go to the note on next string
                    // or loopLimit, if less
                    var previousStringNote = Tuning.OpenStringMidiNotes[iS - 1] + lowerNoteRange;
                    // The offset cancels in this subtraction, so each string except index 0 is
                    // searched across as many frets as the interval to the open note at index iS -
                    // 1, starting from fret lowerNoteRange. Index 0 gets 60 frets, and a
                    // non-positive interval skips the string.
                    loopLimit = previousStringNote - stringNote;
                }
                // Example: the starting string has open note 40, the next index down has 45,
                // lowerNoteRange is 0 and the target is 43. Frets 0 to 4 are tried and fret 3
                // matches. With PitchClass, a target of 55 also matches fret 3, since both 55 and
                // 43 are 7 modulo 12.
                for (var midiPitch = 0; midiPitch < loopLimit; midiPitch++)
                {
                    var fretNote = Tuning.OpenStringMidiNotes[iS] + midiPitch + lowerNoteRange;
                    if (noteMatchingParameter == LowestNoteMatchingParameter.PitchClass)
                    {
                        if (fretNote % 12 == midiTargetNote % 12)
                        {
                            stringIndex = iS;
                            // fretNote equals the open note plus this fret, so the returned fret
                            // always sounds the matched note.
                            fret = midiPitch + +lowerNoteRange;
                            break;
                        }
                    }
                    else if (noteMatchingParameter == LowestNoteMatchingParameter.MidiNote)
                    {
                        if (fretNote == midiTargetNote)
                        {
                            stringIndex = iS;
                            fret = midiPitch + +lowerNoteRange;
                            break;
                        }
                    }
                }

                // The first string with a match ends the search, so strings nearer
                // LowestSoundingStringIndex win.
                if (stringIndex.HasValue && fret.HasValue)
                    break; // stop searching for another string
            }

            return stringIndex.HasValue && fret.HasValue
                ? new StringAndFret(stringIndex.Value, fret.Value, false)
                : null;
        }

        /// <summary>
        /// With the default PitchClass, the note may sound in a different octave from pitch.
        /// Returns null when no string fits. The returned event may have been trimmed, or left out
        /// of TabEvents, by InsertAndOverride.
        /// </summary>
        public TabEvent AddLowestPossibleNote(int tick,
            int duration, MusicXMLUtils.Structure.Pitch pitch,
            LowestNoteMatchingParameter noteMatchingParameter = LowestNoteMatchingParameter.PitchClass)
        {
            var sf = GetLowestNotePossible(pitch.GetRoundedMidiPitch(), noteMatchingParameter);
            if (sf == null) return null;
            var frets = new TabFrets();
            frets.AddNote(new StringAndFret(sf.StringIndex, sf.Fret, false));
            var tabEvent = new TabEvent(tick, duration, frets);
            InsertAndOverride(tabEvent);
            return tabEvent;
        }

        /// <summary>
        /// Starts from an open fret on every string of the tuning and lets ChordLibrary rewrite the
        /// frets for the harmony. The event is inserted and returned only when that succeeds;
        /// otherwise the result is null.
        /// </summary>
        public TabEvent AddCowboyChordEvent(int tick, int duration, Harmony harmony)
        {
            var tabEvent = new TabEvent(tick, duration, new TabFrets());
            tabEvent.Frets.Harmony = harmony;
            for (var iString = 0; iString < Tuning.OpenStringMidiNotes.Length; iString++)
            {
                tabEvent.Frets.Notes.Add(new TabNote(new StringAndFret(iString, 0, false)));
            }

            var successOfFretModification = ChordLibrary.ModifyChordFretsBasedOnTabFretHarmony(tabEvent.Frets, Tuning);
            if (successOfFretModification)
            {
                InsertAndOverride(tabEvent);
                return tabEvent;
            }

            return null;
        }

        /// <summary>
        /// Replaces tabEvent with copies cut on measure lines, then removes the original. A piece
        /// is written once it reaches minimumDurationInTicks and either fills a whole measure or is
        /// the first piece and holds everything left. A shorter remainder is added onto the last
        /// written piece, or carried into the next measure when no piece exists yet. The onset must
        /// lie inside a measure.
        /// </summary>
        public void SplitTabEventByMeasures(TabEvent tabEvent, int minimumDurationInTicks)
        {
            var startTick = tabEvent.OnsetTick;
            var durationLeft = tabEvent.Duration;

            var tabMeasuresCount = TabMeasures.Count;
            var measureIndex = FindMeasureIndexForTick(startTick);
            var tabMeasure = TabMeasures[measureIndex];
            var leftDuration = durationLeft;
            var measureDurationInTicks = tabMeasure.GetMeasureDurationInTicks(TicksPerQuarter);
            // The first chunk runs from the onset to whichever comes first: the end of its measure
            // or the end of the event.
            var accumulatedDuration = Math.Min(durationLeft, tabMeasure.GetMeasureEndTick(TicksPerQuarter) - startTick);
            TabEvent newEvent = null;
            while (leftDuration > 0 && measureIndex < tabMeasuresCount)
            {
                var createNew = false;
                // Example with 1920-tick measures and a minimum of 240: an event at 0 lasting 4320
                // gives a piece from 0 to 1920 and a piece from 1920 lasting 1920. The final 480
                // ticks are then added to that second piece, which ends at 4320.
                if (accumulatedDuration >= minimumDurationInTicks && (accumulatedDuration >= measureDurationInTicks || (newEvent == null && accumulatedDuration == leftDuration)))
                {
                    newEvent = DuplicateToNewTimeAndDuration(tabEvent, startTick, accumulatedDuration);
                    leftDuration -= accumulatedDuration;
                    createNew = true;
                }
                else if (newEvent != null)
                {
                    newEvent.Duration += accumulatedDuration;
                    leftDuration -= accumulatedDuration;
                }
                else // Should not happen
                {
                    leftDuration -= accumulatedDuration;
                }

                measureIndex++;

                if (measureIndex < tabMeasuresCount)
                {
                    tabMeasure = TabMeasures[measureIndex];
                    measureDurationInTicks = tabMeasure.GetMeasureDurationInTicks(TicksPerQuarter);
                    // After a piece is written, the next chunk starts fresh at the next measure;
                    // otherwise the next measure's share is added to the pending chunk.
                    if (createNew)
                    {
                        startTick = tabMeasure.MeasureStartTick;
                        accumulatedDuration = Math.Min(leftDuration, measureDurationInTicks);
                    }
                    else
                    {
                        accumulatedDuration += Math.Min(leftDuration, measureDurationInTicks);
                    }
                }
            }

            // The pieces were appended at the end of TabEvents, so the list is not left in onset
            // order.
            Remove(tabEvent);
        }

        /// <summary>
        /// Goes through the MusicXML model built by ConvertToMusicXml.
        /// </summary>
        public Score ConvertToScore()
        {
            var musicXml = ConvertToMusicXml();
            return new Score(musicXml);
        }

        /// <summary>
        /// After sorting, each event is compared only with the last kept event. An equal onset and
        /// duration merges its notes into that event and drops it, so only neighbours in the sorted
        /// order merge.
        /// </summary>
        public void JoinTabEventsWithEqualTiming()
        {
            if (TabEvents.Count == 0) return;
            SortTabEventsByOnsetTick();
            var newTabEvents = new List<TabEvent>();
            newTabEvents.Add(TabEvents[0]);
            for (var i = 1; i < TabEvents.Count; i++)
            {
                var te1 = newTabEvents.Last();
                var te2 = TabEvents[i];
                if (te1.OnsetTick == te2.OnsetTick && te1.Duration == te2.Duration)
                {
                    // combine
                    te1.Frets.AddNotes(te2.Frets.Notes);
                }
                else
                {
                    newTabEvents.Add(TabEvents[i]);
                }
            }

            TabEvents = newTabEvents;
        }
        /// <summary>
        /// Events with a harmony, or with at most one note, are kept as they are. Any other event
        /// becomes one copy per note, each copy holding a one-note list.
        /// </summary>
        public void SplitNonChordTabEventsWithMultipleFrets()
        {
            if (TabEvents.Count == 0) return;
            SortTabEventsByOnsetTick();
            var newTabEvents = new List<TabEvent>();
            for (var i = 0; i < TabEvents.Count; i++)
            {
                var tabEvent = TabEvents[i];
                if (tabEvent.Frets.Harmony != null)
                {
                    // Chords allowed to have multiple notes
                    newTabEvents.Add(tabEvent);
                    continue;
                }

                if (tabEvent.Frets.Notes.Count <= 1)
                {
                    newTabEvents.Add(tabEvent);
                    continue;
                }

                // Not a chord, should have just a single note, split to multiple tab events
                foreach (var tabNote in tabEvent.Frets.Notes)
                {
                    var newTabEvent = new TabEvent(tabEvent);
                    newTabEvent.Frets.Notes = new List<TabNote> { tabNote };
                    newTabEvents.Add(newTabEvent);
                }
            }

            TabEvents = newTabEvents;
        }

        /// <summary>
        /// Builds the measures with their attributes, tempos and rehearsal marks, then fills them
        /// with notes and rests. It then adds beams, stems and accidentals per measure, using the
        /// staff center line of a clef guessed from the tuning and each measure's key.
        /// </summary>
        public ScorePartwise ConvertToMusicXml()
        {
            var converterMeasures = CreateScorePartwisePartMeasures(TabMeasures.Count).ToList();
            GenerateNotesSequentiallyToMeasures(converterMeasures);

            var staffCenterLinePitch = Clef.GuessClefBasedOnTuning(Tuning).GetStaffCenterLinePitch();
            for (var i = 0; i < converterMeasures.Count; i++)
            {
                var measureNotes = converterMeasures[i].Items.OfType<MusicXMLUtils.Structure.Note>().ToList();
                measureNotes.GenerateBeamsAndStems(BeamAndStemHelpers.GetMaxTicksPerBeamGroup(TicksPerQuarter, TabMeasures[i]), staffCenterLinePitch);
                Measure.GenerateAccidentals(TabMeasures[i].Key.Fifths, measureNotes);
            }

            // The part and the score part share the id P1, which is how MusicXML ties the
            // part-list entry to the part's measures.
            var scorePartWisePart = new ScorePartwisePart
            {
                Id = "P1",
                Measure = converterMeasures,
            };
            var scorePart = new ScorePart
            {
                Id = "P1",
                PartName = new PartName { Value = _partName },
                MidiInstrument = MidiInstrument.WrapToArray(),
                ScoreInstrument = ScoreInstrument.WrapToArray()
            };
            var scorePartWise = MusicXmlFactory.CreateScorePartwise("Song title",
                                                                    scorePartWisePart, scorePart);
            return scorePartWise;
        }

        /// <summary>
        /// Throws when there are no measures. It changes the tab: measure starts are recomputed, a
        /// 120 BPM tempo at tick 0 is added when there are none, and TempoChanges is sorted so each
        /// measure can take its tempos with SkipWhile and TakeWhile.
        /// </summary>
        private IEnumerable<ScorePartwisePartMeasure> CreateScorePartwisePartMeasures(int count)
        {
            if (TabMeasures.Count == 0)
            {
                throw new InvalidOperationException("No tab measures exist");
            }

            UpdateMeasureStartTicks();

            if (TempoChanges.Count == 0)
            {
                TempoChanges.Add(Tempo.CreateTempoChange(
                    120d, 0));
            }

            TempoChanges.SortByOnsetTick();
            // Time and key attributes are emitted only where a measure differs from the one before
            // it. Starting from the first measure's values avoids repeating what
            // CreateFirstMeasureAttributes already states. The lambda updates these captured
            // values, so the measures must be processed once and in order.
            var currentTimeSignature = TabMeasures.First().Time;
            var currentKeySignature = TabMeasures.First().Key;

            return TabMeasures.ZipWith(MusicXmlFactory.CreateMeasures(count), (tm, pm, iM) =>
            {
                if (iM == 0) pm.Add(CreateFirstMeasureAttributes());

                if (!tm.Time.IsEqualTo(currentTimeSignature))
                {
                    currentTimeSignature = tm.Time;
                    pm.Add(currentTimeSignature.CreateTimeAttributes());
                }
                if (!tm.Key.Equals(currentKeySignature))
                {
                    currentKeySignature = tm.Key;
                    pm.Add(currentKeySignature.CreateKeyAttributes());
                }

                var rehearsalDirection = MusicXmlFactory.CreateRehearsalDirection(tm.RehearsalMark);
                if (rehearsalDirection != null)
                {
                    pm.Add(rehearsalDirection);
                }
                var startTick = tm.MeasureStartTick;
                var endTick = tm.GetMeasureEndTick(TicksPerQuarter);

                // Tempos starting inside the measure are kept, with onsets made relative to its
                // start. Example: for a measure from 1920 to 3840, a tempo at 2400 gets offset
                // 480.
                var tempoItems = TempoChanges.SkipWhile(tc => tc.OnsetTick < startTick).TakeWhile(tc => tc.OnsetTick < endTick).Select(tc => new MusicChangeEvent<Tempo>(tc.Item, 0, tc.OnsetTick - startTick)).ToMeasureItems("1").ToList();
                pm.Items.AddRange(tempoItems);
                // A tempo change at the measure's start states divisions of its own: the tab's come back for the notes.
                if (tempoItems.OfType<Attributes>().Any())
                {
                    var tabDivisions = new Attributes();
                    tabDivisions.SetDivisions(TicksPerQuarter);
                    pm.Add(tabDivisions);
                }
                return pm;
            });
        }
        /// <summary>
        /// Divisions equal TicksPerQuarter, so tab tick counts are passed directly as MusicXML
        /// durations for notes and rests.
        /// </summary>
        private Attributes CreateFirstMeasureAttributes()
        {
            var firstTabMeasure = TabMeasures.First();
            var attributes = MusicXmlFactory.CreateFirstMeasureAttributes(TicksPerQuarter,
                                                                     Tuning,
                                                                     Clef.CreateTabClef(),
                                                                     firstTabMeasure.Time,
                                                                     firstTabMeasure.Key);
            return attributes;
        }


        /// <summary>
        /// Creates one tab measure per score measure, with the same time signature and rehearsal
        /// mark and the first start key. When there is no start key it uses zero fifths major. It
        /// then lays out the start ticks.
        /// </summary>
        private static void TransferMeasureStuff(MusicScoreTab tabScore, IEnumerable<Measure> measures)
        {
            foreach (var measure in measures)
            {
                var tabMeasure = new TabMeasure(new TimeSignature(measure))
                {
                    RehearsalMark = measure.RehearsalMark,
                    Key = measure.StartKeys.FirstOrDefault() ?? new KeySignature(0, "major")
                };

                tabScore.TabMeasures.Add(tabMeasure);
            }
            tabScore.UpdateMeasureStartTicks();
        }

        /// <summary>
        /// Needs TransferMeasureStuff to run first, because it indexes tab measures by score
        /// measure and uses their start ticks. Each tempo onset is rebased from the score measure's
        /// ticks per quarter to the tab's. The score measure's own tempo list is sorted in place.
        /// </summary>
        private static void TransferMeasureTempo(MusicScoreTab tabScore, IList<Measure> measures)
        {
            for (var iMeasure = 0; iMeasure < measures.Count; iMeasure++)
            {
                var measure = measures[iMeasure];
                var musicChangeEvent = measure.TempoChanges;
                musicChangeEvent.SortByOnsetTick();
                var tabMeasure = tabScore.TabMeasures[iMeasure];
                foreach (var tempoItem in musicChangeEvent)
                {
                    var differenceInTicksInScore = Utilities.ConvertTicksToNewBase(
                        tempoItem.OnsetTick, measure.TicksPerQuarter, tabScore.TicksPerQuarter);
                    var differenceInTicksInTab = tabMeasure.MeasureStartTick + differenceInTicksInScore;

                    var item = Tempo.CreateTempoChange(tempoItem.Item.BeatsPerMinute, differenceInTicksInTab);

                    tabScore.TempoChanges.Add(item);
                }
            }
        }

        /// <summary>
        /// The 32nd note and the 16th triplet are always included, together with every note's
        /// graphic duration, so the chosen resolution covers them even for a part without notes.
        /// </summary>
        private static int GetSufficientTicksPerQuarter(ICollection<Measure> measures)
        {
            var notationDurations = new List<NotationDuration>
            {
                new NotationDuration(NoteTypeValue.Item32nd),
                new NotationDuration(NoteTypeValue.Item16th, 0, NotationDuration.Triplet)
            };
            if (measures != null && measures.Count > 0)
            {
                var noteNotationDurations =
                    measures.SelectMany(tm => tm.Notes).Select(n => n.GraphicDuration);
                notationDurations.AddRange(noteNotationDurations);
            }

            return NotationDuration.GetSufficientTicksPerQuarter(notationDurations);
        }

        /// <summary>
        /// Tuplet ratios are checked for every note, rests included, and an unsupported ratio
        /// throws. Rests, notes that continue a tie and notes without a string and fret are then
        /// skipped. An onset note becomes a one-note event lasting its whole tied length.
        /// </summary>
        private static void FillInNoteEvents(MusicScoreTab tabScore, IList<Measure> measures)
        {
            for (var iMeasure = 0; iMeasure < measures.Count; iMeasure++)
            {
                var measure = measures[iMeasure];
                var tabMeasure = tabScore.TabMeasures[iMeasure];
                foreach (var note in measure.Notes)
                {
                    var timeModification = note.GraphicDuration.Modification;
                    if (timeModification != null)
                    {
                        var foundSupported =
                            SupportedTimeModifications.Any(aTm => aTm.HasSimilarFraction(timeModification));

                        if (!foundSupported) throw new NotSupportedException("MusicScoreTab does not yet support tuplet " +
                            timeModification.ToDisplayString());
                    }

                    if (note.Rest || note.FullMeasureRest) continue;
                    if (!note.IsOnsettingNoteByTies()) continue;
                    if (note.StringAndFret == null) continue;
                    var onsetInTab = ConvertToTabTick(note.OnsetTick, measure, tabMeasure, tabScore.TicksPerQuarter);
                    var durationInTab = note.GetTiedNoteLenghtInTicksByGraphicalDurations(tabScore.TicksPerQuarter);
                    var frets = new TabFrets();
                    frets.Notes.Add(new TabNote(note));
                    var tabEvent = new TabEvent(onsetInTab, durationInTab, frets);
                    tabScore.TabEvents.Add(tabEvent);
                }
            }
            // FillInHarmony's binary search relies on this onset order, which the join that
            // follows keeps.
            tabScore.SortTabEventsByOnsetTick();
            tabScore.JoinTabEventsWithEqualTiming(); // Because chorded notes in tab will not have identical pitch in score!
        }

        /// <summary>
        /// A score tick inside a measure is rebased to the tab's resolution and offset by the tab
        /// measure's start tick.
        /// </summary>
        private static int ConvertToTabTick(int onsetTick, Measure measure, TabMeasure tabMeasure, int ticksPerQuarter)
        {
            var differenceInTicksInDifferentBase = Utilities.ConvertTicksToNewBase(
                onsetTick, measure.TicksPerQuarter, ticksPerQuarter);
            return tabMeasure.MeasureStartTick + differenceInTicksInDifferentBase;
        }

        /// <summary>
        /// Attaches each score harmony to a tab event starting at exactly the same tab tick, found
        /// by binary search on the onset-sorted events. A harmony with no event at its onset is not
        /// attached. When several events share that onset, BinarySearch returns any one of them.
        /// </summary>
        private static void FillInHarmony(MusicScoreTab tabScore, IList<Measure> measures)
        {
            if (tabScore.TabMeasures.Count != measures.Count)
            {
                throw new ArgumentException(string.Format(
                    "Tab should contain measures, tab measure count {0}, music score measures count {1}",
                    tabScore.TabMeasures.Count, measures.Count));
            }

            Utilities.OnsetTickComparer<TabEvent> tabEventComparer = new Utilities.OnsetTickComparer<TabEvent>();
            // This is the placeholder to search for notes with same onset.
            var placeHolderItem = new TabEvent(0, 0, new TabFrets());
            for (var iMeasure = 0; iMeasure < measures.Count; iMeasure++)
            {
                var measure = measures[iMeasure];
                var tabMeasure = tabScore.TabMeasures[iMeasure];
                var harmonyEvents = measure.MeasureElements.OfType<HarmonyEvent>();
                foreach (var harmonyEvent in harmonyEvents)
                {
                    var onsetInTab = ConvertToTabTick(harmonyEvent.OnsetTick, measure, tabMeasure, tabScore.TicksPerQuarter);
                    // The same placeholder is reused; only its onset changes, and that is all the
                    // comparer looks at.
                    placeHolderItem.OnsetTick = onsetInTab;
                    var tabEventIndex = tabScore.TabEvents.BinarySearch(placeHolderItem, tabEventComparer);
                    if (tabEventIndex >= 0)
                    {
                        var tabEvent = tabScore.TabEvents[tabEventIndex];
                        tabEvent.Frets.Harmony = new Harmony(harmonyEvent.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first instrument is kept; a null or empty array leaves the property unchanged.
        /// </summary>
        private static void TransferMidiInstrument(MusicScoreTab musicScoreTab, MidiInstrument[] midiInstruments)
        {
            if (midiInstruments != null && midiInstruments.Length > 0)
            {
                musicScoreTab.MidiInstrument = midiInstruments[0];
            }
        }

        private static void TransferScoreInstrument(MusicScoreTab musicScoreTab, ScoreInstrument[] scoreInstruments)
        {
            if (scoreInstruments != null && scoreInstruments.Length > 0)
            {
                musicScoreTab.ScoreInstrument = scoreInstruments[0];
            }
        }

        /// <summary>
        /// Order matters here: measures must exist with start ticks before tempos and notes are
        /// placed, and notes must be sorted before harmonies are searched. A part without measures
        /// gives an empty tab.
        /// </summary>
        public static MusicScoreTab ConvertFromPart(Part part)
        {
            if (part.StringTuning == null)
                throw new ArgumentException("Tuning must be defined, no automatic assignment of notes to tuning strings supported.");
            var ticksPerQuarter = GetSufficientTicksPerQuarter(part.Measures);
            var musicScoreTab = new MusicScoreTab(ticksPerQuarter, part.StringTuning, part.PartName?.Value);
            if (part.Measures == null)
                return musicScoreTab;
            TransferMeasureStuff(musicScoreTab, part.Measures);
            TransferMeasureTempo(musicScoreTab, part.Measures);
            FillInNoteEvents(musicScoreTab, part.Measures);
            FillInHarmony(musicScoreTab, part.Measures);
            TransferMidiInstrument(musicScoreTab, part.MidiInstrument);
            TransferScoreInstrument(musicScoreTab, part.ScoreInstrument);
            return musicScoreTab;
        }

        /// <summary>
        /// Example: two measures of 1920 ticks and one event from 480 to 960 give 0, 480, 960, 1920
        /// and 3840. Duplicate ticks collapse in the set.
        /// </summary>
        public List<int> CreateNoteOnsetAndOffsetTickList()
        {
            UpdateMeasureStartTicks();

            var tickPositions = new HashSet<int>(TabMeasures.Select(tm => tm.MeasureStartTick));
            var finalMeasureEndTick = TabMeasures.LastOrDefault()?.GetMeasureEndTick(TicksPerQuarter);
            if (finalMeasureEndTick.HasValue)
                tickPositions.Add(finalMeasureEndTick.Value);
            foreach (var tabEvent in TabEvents)
            {
                tickPositions.Add(tabEvent.OnsetTick);
                tickPositions.Add(tabEvent.EndTick);
            }

            var result = tickPositions.ToList();
            result.Sort();
            return result;
        }

        /// <summary>
        /// Each gap between consecutive ticks is broken by BreakdownTickDurations into pieces drawn
        /// from SupportedTickFractions, and each piece is added to the last expanded tick. An empty
        /// list throws, because of First.
        /// </summary>
        public List<int> BreakGridAreasToGraphicalDurations(IList<int> tickTimings)
        {
            var supportedFractions = SupportedTickFractions;
            var tickTimingsExpanded = new List<int>
            {
                tickTimings.First()
            };
            for (var i = 0; i < tickTimings.Count - 1; i++)
            {
                var noteTickDuration = tickTimings[i + 1] - tickTimings[i];
                var individualTickDurations = Utilities.BreakdownTickDurations(noteTickDuration, TicksPerQuarter, supportedFractions);
                foreach (var individualTickDuration in individualTickDurations)
                    tickTimingsExpanded.Add(tickTimingsExpanded.Last() + individualTickDuration);
            }

            return tickTimingsExpanded;
        }

        /// <summary>
        /// Plain and single-dotted lengths, plus each of them scaled by every supported tuplet
        /// ratio: 2 + 2 × 4 = 10 fractions. The list is rebuilt on each read.
        /// </summary>
        public static IList<Fraction> SupportedTickFractions
        {
            get
            {
                var supportedFractions = new List<Fraction>
                {
                    Fraction.Unit, // Normal
                    NotationDuration.DotsFraction(1), // Regular dots
                };
                var supportedFullFractions = new List<Fraction>(supportedFractions);
                foreach (var supportedFraction in supportedFractions)
                {
                    supportedFullFractions.AddRange(SupportedTimeModifications
                        .Select(tm => tm.ToFraction().MultiplyBy(supportedFraction)));
                }

                return supportedFullFractions;
            }
        }

        /// <summary>
        /// Connects notes across events, then walks the grid of graphical durations. Each grid span
        /// goes into the measure containing its start: as a rest when no event covers that tick,
        /// otherwise as one note per fret of every covering event, tied where the event started
        /// before the span or continues past its end.
        /// </summary>
        private void GenerateNotesSequentiallyToMeasures(IList<ScorePartwisePartMeasure> converterMeasures)
        {
            SortTabEventsByOnsetTick();
            ConnectNotes();
            var tabEventItems = TabEvents.Select(
                (t, i) => new IntervalTree.Interval<int>(t.OnsetTick, t.EndTick, t, i));
            var measureItems = TabMeasures.Select(
                (t, i) => new IntervalTree.Interval<int>(t.MeasureStartTick, t.GetMeasureEndTick(TicksPerQuarter), t, i));
            var tabEventTimeTree = new IntervalTree.IntervalTree<int>(tabEventItems);
            var tempMeasureTree = new IntervalTree.IntervalTree<int>(measureItems);
            var allTicks = CreateNoteOnsetAndOffsetTickList();
            var gridTicks = BreakGridAreasToGraphicalDurations(allTicks);
            var ticksInPairs = gridTicks.ZipWith(gridTicks.Skip(1), (tickStart, tickEnd) => new IntRange(tickStart, tickEnd));
            foreach (var tickInPair in ticksInPairs)
            {
                var measures = tempMeasureTree.Search(tickInPair.Start);
                if (measures.Count == 0) continue;
                var measureIndex = measures.First().Index;
                var measure = converterMeasures[measureIndex];
                var key = TabMeasures[measureIndex].Key.Fifths;
                var tabEvents = tabEventTimeTree.Search(tickInPair.Start).Select(t => (TabEvent)t.ObjectRef).ToList();
                NotationDuration notationDuration;
                // Throws when the span's tick count matches no notation duration among the
                // supported fractions and tuplets; the message names the span.
                notationDuration = NotationDuration.FromTicks(tickInPair.Count,
                                                           TicksPerQuarter,
                                                           3,
                                                           SupportedTimeModifications);
                if (notationDuration == null)
                {
                    var errMsg = $"Could not determine duration for {tickInPair.Count} with tpq = {TicksPerQuarter}, measure index = {measureIndex}, ticks area {tickInPair.Start}-{tickInPair.End}";
                    throw new ArgumentException(errMsg);
                }

                if (tabEvents.Count == 0)
                {
                    measure.Add(MusicXmlFactory.CreateRest(tickInPair.Count, notationDuration, "1"));
                    continue;
                }

                // The first note of the span is plain, and every following note is marked as a
                // chord, across all the events covering the span.
                var isChord = false;
                foreach (var tabEvent in tabEvents)
                {
                    // A harmony is written only at its event's onset, not on the later spans that
                    // continue the event.
                    if (tabEvent.OnsetTick == tickInPair.Start && tabEvent.Frets.Harmony != null)
                    {
                        measure.Add(tabEvent.Frets.Harmony.ToXmlHarmony());
                    }

                    // A span that continues an earlier part of its event gets a tie stop instead
                    // of hammer-on, pull-off and slide stops. When the event still holds the
                    // span's end tick, the span gets a tie start instead of their starts.
                    var adjacentBefore = tabEvent.OnsetTick < tickInPair.Start;
                    var adjacentAfter = tabEvent.ContainsTick(tickInPair.End);

                    foreach (var tabNote in tabEvent.Frets.Notes)
                    {
                        var pitch = tabNote.ToPitch(Tuning, KeySignature.UseSharps(key));
                        var note = MusicXmlFactory.CreatePitchedNote(pitch, tickInPair.Count, notationDuration, isChord, "1");
                        isChord = true;    // N + 1:th note is chord (MusicXML supports monophonic music only!)
                        note.Accidental = pitch.GetAccidentalForPitch();

                        // Muted strings get an X notehead.
                        note.Notehead = tabNote.StringAndFret.IsMuted ? new Notehead()
                        {
                            Value = NoteheadValue.X
                        } : null;
                        var technical = tabNote.StringAndFret.CreateTechnical();
                        tabNote.AddBendsTo(technical);

                        if (adjacentBefore)
                        {
                            note.AddTie(StartStop.Stop);
                        }
                        else
                        {
                            tabNote.CopyHammerOnPullOffTo(technical, StartStop.Stop);
                            tabNote.CopySlideTo(note, StartStop.Stop);
                        }

                        if (adjacentAfter)
                        {
                            note.AddTie(StartStop.Start);
                        }
                        else
                        {
                            tabNote.CopyHammerOnPullOffTo(technical, StartStop.Start);
                            tabNote.CopySlideTo(note, StartStop.Start);
                        }

                        note.AddNotationItem(technical);
                        measure.Add(note);
                    }
                }
            }
        }

        /// <summary>
        /// Same computation as TicksToQuarterNoteBeats.
        /// </summary>
        public double GetBeatsFromTick(int tick)
        {
            return (double)tick / TicksPerQuarter;
        }

        /// <summary>
        /// Clears every note's connections except Connection.Start. It then links each note to the
        /// first note on the same string among the events that start exactly when its event ends.
        /// TabEvents must be sorted by onset.
        /// </summary>
        private void ConnectNotes()
        {
            foreach (var tabNote in TabEvents.SelectMany(te => te.Frets.Notes))
            {
                tabNote.PreserveOnly(Connection.Start);
            }
            // Note: this is sequential in time now as all tab events are in OnsetTick order
            for (var i = 0; i < TabEvents.Count; i++)
            {
                var tabEvent = TabEvents[i];
                // Searching from this event onward is enough, because in onset order the events
                // starting at its end come later in the list.
                var closeInBetween = GetTabEventsStartingAt(TabEvents.Skip(i), tabEvent.EndTick)
                    .SelectMany(te => te.Frets.Notes).ToList();
                foreach (var joinerNote in tabEvent.Frets.Notes)
                {
                    joinerNote.ConnectWith(closeInBetween.FirstOrDefault(ecah => ecah.OnSameStringWith(joinerNote)));
                }
            }
        }

        /// <summary>
        /// Relies on onset order: it skips earlier events and stops at the first later onset.
        /// </summary>
        private static IEnumerable<TabEvent> GetTabEventsStartingAt(IEnumerable<TabEvent> tabEvents, int tick)
        {
            return tabEvents.SkipWhile(te => te.OnsetTick < tick).TakeWhile(te => te.OnsetTick == tick);
        }

        /// <summary>
        /// Tuplet ratios accepted when reading a part, used to build SupportedTickFractions and to
        /// look up note durations.
        /// </summary>
        private static readonly TimeModification[] SupportedTimeModifications = new[]
        {
            new TimeModification(3, 2), // triple
            new TimeModification(5, 4), // quintuplet
            new TimeModification(7, 4), // septuplet
            new TimeModification(9, 8) // nonuplet
        };
    }
}
