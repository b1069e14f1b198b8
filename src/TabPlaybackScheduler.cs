/*
 * Turns a tablature score into timed notes and per-string pitch-bend segments, then feeds them to
 * synths as playback time advances. The static Create methods convert tick positions to time
 * through a caller-supplied beats-to-time function, and their lists go into the constructor.
 * Update must be called repeatedly with the current playback time. It moves a cursor through the
 * note list, hands each note starting within a look-ahead window to the synth for its voice, and
 * then sets every voice's pitch bend. Tab note voices are string indices, which also index the
 * bend lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;

public class TabPlaybackScheduler
{
    /// <summary>
    /// Must be sorted by start time, because Update scans it forward with a single cursor.
    /// </summary>
    private readonly List<ScheduledNote> notes;
    private readonly Func<int, ISynth> getSynth;
    private readonly List<List<PitchBendSegment>> bendsPerVoice;
    /// <summary>
    /// Cursor into notes. Every note before it has already been scheduled or skipped.
    /// </summary>
    private int nextNoteIndex;
    /// <summary>
    /// Starts at MinValue, so the first Update neither returns early nor counts as a rewind.
    /// </summary>
    private TimeSpan lastTime = TimeSpan.MinValue;
    private TimeSpan lookAhead = TimeSpan.FromMilliseconds(100);

    public TabPlaybackScheduler(List<ScheduledNote> notes, Func<int,
ISynth> getSynth, List<List<PitchBendSegment>> bends = null, float volume = 1)
    {
        this.notes = notes;
        bendsPerVoice = bends;
        this.getSynth = getSynth;
        Volume = volume;
    }

    public float Volume { get; set; }

    public void Update(TimeSpan time, double speed = 1)
    {
        // A repeated time does nothing, so no note is scheduled twice and no bends are resent.
        if (lastTime == time) { return; }

        // A backward seek resets the cursor so the skip loop below can find the new position from
        // the start.
        if (time < lastTime)
        {
            nextNoteIndex = 0;
        }
        int count = notes.Count;
        // Notes that start before the current time are skipped rather than played late.
        while ((nextNoteIndex < count && notes[nextNoteIndex].Position.Start <
time))
        {
            nextNoteIndex++;
        }

        // Faster playback shrinks offsets and durations. For example, speed 2 gives a scale of
        // 0.5.
        var tempoScale = 1 / speed;
        var timeSpan = time + lookAhead;
        // Only notes starting within the next lookAhead (100 ms) are scheduled now. Later ones
        // wait for a later call.
        while ((nextNoteIndex < count && notes[nextNoteIndex].Position.Start <
timeSpan))
        {
            var note = notes[nextNoteIndex++];
            var startTimeRelative = (note.Position.Start -
time).ScaleBy(tempoScale);
            var iSynth = getSynth(note.Voice);
            iSynth.PlayMidiNote(
                note.MidiNote,
                startTimeRelative,
                note.Position.Duration.ScaleBy(tempoScale),
                note.Gain * Volume);
        }

        if (bendsPerVoice != null) { ApplyPitchBends(time); }
        lastTime = time;
    }

    /// <summary>
    /// Returns the first segment whose half-open range contains time, or null if none does.
    /// </summary>
    private static PitchBendSegment FindActiveBend(IList<PitchBendSegment> bends, TimeSpan
time)
    {
        var bendCount = bends.Count;

        for (var j = 0; j < bendCount; j++)
        {
            var segment = bends[j];
            if (segment.Position.Start <= time
                && time < segment.Position.End)
            {
                return segment;
            }
        }

        return null;
    }

    private void ApplyPitchBends(TimeSpan time)
    {
        var voiceCount = bendsPerVoice.Count;

        for (var i = 0; i < voiceCount; i++)
        {
            if (bendsPerVoice[i] != null)
            {
                var segment = FindActiveBend(bendsPerVoice[i], time);
                // With no active segment, 0 is sent, which returns the voice to unbent pitch.
                var semitones = segment?.GetSemitonesAt(time) ?? 0;
                // Runs on every Update for each string that has a bend list, even when the value
                // has not changed.
                getSynth(i).PitchBend(semitones);
            }
        }
    }

    public static List<ScheduledNote> CreateMetronomeNotes(MusicScore.MusicScoreTab
tab, Func<double, TimeSpan> beatsToTime)
    {
        // Turns ticks into quarter-note beats. With 480 ticks per quarter, 960 ticks become 2.0
        // beats for beatsToTime.
        var beatsPerTick = 1 / (double)tab.TicksPerQuarter;

        TimeSpan TicksToTime(int ticks)
        {
            return beatsToTime(ticks * beatsPerTick);
        }

        var result = new List<ScheduledNote>();

        foreach (var tabMeasure in tab.TabMeasures)
        {
            var tickDuration =
tabMeasure.Time.NumeratorInTicks(tab.TicksPerQuarter);
            var tabMeasureTimeStart = tabMeasure.MeasureStartTick;

            // Lays Numerator consecutive clicks from the measure start, each tickDuration ticks
            // long. Voice stays 0.
            for (var beat = 0; beat <
tabMeasure.Numerator; beat++)
            {
                var timeStart = TicksToTime(tabMeasureTimeStart);
                tabMeasureTimeStart += tickDuration;
                var timeEnd = TicksToTime(tabMeasureTimeStart);
                var note = new ScheduledNote
                {
                    Position = TimeRange.FromStartAndEnd(timeStart,
timeEnd),
                    MidiNote = beat == 0 ? 83 : 76,
                    Gain = 1f
                };
                result.Add(note);
            }
        }
        return result;
    }

    public static List<ScheduledNote> CreateTabNotes(MusicScore.MusicScoreTab
tab, Func<double, TimeSpan> beatsToTime)
    {
        var beatsPerTick = 1 / (double)tab.TicksPerQuarter;

        TimeSpan TicksToTime(int ticks)
        {
            return beatsToTime(ticks * beatsPerTick);
        }

        var result = new List<ScheduledNote>();

        foreach (var tabEvent in tab.TabEvents)
        {
            var timeStart = TicksToTime(tabEvent.OnsetTick);
            var timeEnd = TicksToTime(tabEvent.EndTick);

            foreach (var note in tabEvent.Frets.Notes)
            {
                // Muted strings produce no note.
                if (note.StringAndFret.IsMuted) { continue; }
                var midiNote =
note.StringAndFret.ToMidi(tab.Tuning);
                var scheduledNote = new ScheduledNote
                {
                    Position =
TimeRange.FromStartAndEnd(timeStart, timeEnd),
                    Gain = 1f,
                    MidiNote = midiNote,
                    Voice = note.StringAndFret.StringIndex
                };
                result.Add(scheduledNote);
            }
        }
        return result;
    }

    public static List<List<PitchBendSegment>> CreatePitchBends(MusicScore.MusicScoreTab
tab, Func<double, TimeSpan> beatsToTime)
    {
        var beatsPerTick = 1 / (double)tab.TicksPerQuarter;
        // One slot per open string. Slots stay null for strings without bends, and ApplyPitchBends
        // skips those voices.
        var bendsPerString = Enumerable.Repeat<List<PitchBendSegment>>(null,
tab.Tuning.OpenStringMidiNotes.Length).ToList();

        TimeSpan TicksToTime(int ticks)
        {
            return beatsToTime(ticks * beatsPerTick);
        }

        void AddSegment(int stringIndex, TimeRange range, float startSemitones, float
endSemitones)
        {
            var segments = bendsPerString.ElementAt(stringIndex);

            segments?.Add(new PitchBendSegment(range, startSemitones, endSemitones));
        }

        // Each bend becomes two segments, covering the first quarter and the remaining three
        // quarters of the note. A plain bend ramps 0 to BendAlter and then holds. When Bend.Item
        // is set, the release shape ramps BendAlter to 0 and then holds at 0. For example, a 400
        // ms note with BendAlter 2 rises from 0 to 2 during 0–100 ms and stays at 2 until 400 ms.
        var segmentFractions = new float[] { 0f, 0.25f, 1f };
        var bendShape = new float[] { 0f, 1f, 1f };
        var releaseShape = new float[] { 1f, 0f, 0f };

        foreach (var tabEvent in tab.TabEvents)
        {
            var timeStart = TicksToTime(tabEvent.OnsetTick);
            var duration = TicksToTime(tabEvent.EndTick) - timeStart;

            foreach (var note in tabEvent.Frets.Notes)
            {
                if (note.StringAndFret.IsMuted || note.Bend == null)
{ continue; }
                var shape = note.Bend.Item != null ? releaseShape :
bendShape;
                if (bendsPerString[note.StringAndFret.StringIndex] == null)
{ bendsPerString[note.StringAndFret.StringIndex] = new List<PitchBendSegment>(); }
                for (var i = 1; i < segmentFractions.Length; i++)
                {
                    var segmentStart = timeStart +
duration.ScaleBy(segmentFractions[i - 1]);
                    var segmentEnd = timeStart +
duration.ScaleBy(segmentFractions[i]);
                    var bendAlter = (float)note.Bend.BendAlter;
                    AddSegment(note.StringAndFret.StringIndex,
TimeRange.FromStartAndEnd(segmentStart, segmentEnd), bendAlter * shape[i - 1],
bendAlter * shape[i]);
                }
            }
        }

        return bendsPerString;
    }

    public class ScheduledNote
    {
        public TimeRange Position;
        public int MidiNote;
        public int Voice;
        public float Gain;
    }

    public class PitchBendSegment
    {
        public readonly TimeRange Position;
        public readonly float StartSemitones;
        public readonly float EndSemitones;

        public PitchBendSegment(TimeRange position, float startSemitones, float endSemitones)
        {
            Position = position;
            StartSemitones = startSemitones;
            EndSemitones = endSemitones;
        }

        /// <summary>
        /// Linear interpolation across the segment. With start 0, end 2 and fraction 0.5, this
        /// gives 1 semitone.
        /// </summary>
        public float GetSemitonesAt(TimeSpan time)
        {
            float fraction =
(float)Position.PositionToFractionOfRange(time);
            return StartSemitones + (EndSemitones - StartSemitones) *
fraction;
        }
    }
}
