/*
 * Turns a tab score into synthesizer playback. LoadScore converts ticks to times through the
 * caller's quarters-to-time function, builds synth notes from fretted notes, per-string pitch-bend
 * lists from bends, and one click per beat, and hands them to two NotePlayer instances.
 * SetPlaybackPosition then drives whichever players PlayNotes and PlayMetronome enable. Notes
 * reach the synth pool by index through GetNoteSynth, while clicks all share one synth.
 */
namespace Drasaren
{
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using MusicXMLUtils.Structure;

public class MusicScoreMetronomePlayer : System.IDisposable
{
    public bool PlayNotes { get; set; }
    public bool PlayMetronome { get; set; }

    List<ISynth> noteSynths;
    ISynth clickSynth;

    /// <summary>
    /// Creates one synth per index below synthCount, and GetNoteSynth throws for any index at or
    /// above it.
    /// </summary>
    public MusicScoreMetronomePlayer(MidiUtilities.MidiInstrument instrument, int synthCount, bool playNotes = true, bool playMetronome = true)
    {
        noteSynths = Enumerable.Range(0, synthCount)
            .Select(index => SynthFactory.SynthForInstrument(instrument, 2))
            .ToList();
        clickSynth = SynthFactory.SynthForClick();
        PlayNotes = playNotes;
        PlayMetronome = playMetronome;
    }

    NotePlayer notePlayer, metronomePlayer;

    /// <summary>
    /// A null instrument or a MidiProgram that is not an integer falls back to nylon acoustic
    /// guitar.
    /// </summary>
    public static MidiUtilities.MidiInstrument ToMidiInstrument(MusicXMLUtils.Structure.MidiInstrument instrument)
    {
        if (instrument != null && int.TryParse(instrument.MidiProgram, out int program))
        {
            return (MidiUtilities.MidiInstrument) program;
        }

        return MidiUtilities.MidiInstrument.Acoustic_Guitar_Nylon;
    }

    /// <summary>
    /// Dispose also runs from the finalizer, so it can run after an explicit call as well.
    /// </summary>
    ~MusicScoreMetronomePlayer()
    {
        Dispose();
    }

    public void Dispose()
    {
        notePlayer = null;
        metronomePlayer = null;
        Disposable.SafeDisposeAll(ref noteSynths);
        Disposable.SafeDispose(ref clickSynth);
    }

    public void LoadScore(MusicScoreTab score, System.Func<double, System.TimeSpan> quartersToTime)
    {
        // Each Set call replaces the previous player, so loading a new score discards the old
        // notes and clicks.
        List<NotePlayer.SynthNote> notes = CreateNotes(score, quartersToTime);
        List<List<NotePlayer.PitchBend>> pitchBends = CreateStringPitchBends(score, quartersToTime);
        SetNotes(notes, pitchBends);

        var clicks = CreateMetronomeClicks(score, quartersToTime);
        SetMetronomeClicks(clicks);
    }

    public void SetNotes(List<NotePlayer.SynthNote> notes, List<List<NotePlayer.PitchBend>> pitchBends = null)
    {
        notePlayer = new NotePlayer(notes, GetNoteSynth, pitchBends);
    }

    public void SetMetronomeClicks(List<NotePlayer.SynthNote> notes)
    {
        metronomePlayer = new NotePlayer(notes, GetClickSynth);
    }

    /// <summary>
    /// The position and speed go only to players that are both enabled and loaded, and the others
    /// are left untouched.
    /// </summary>
    public void SetPlaybackPosition(System.TimeSpan position, double speed = 1)
    {
        if (PlayNotes && notePlayer != null)
        {
            notePlayer.SetPlaybackPosition(position, speed, null, null);
        }
        if (PlayMetronome && metronomePlayer != null)
        {
            metronomePlayer.SetPlaybackPosition(position, speed, null, null);
        }
    }

    static List<NotePlayer.SynthNote> CreateMetronomeClicks(MusicScoreTab score, System.Func<double, System.TimeSpan> quartersToTime)
    {
        // Ticks become quarters and then a time, so with 480 ticks per quarter, tick 960 becomes
        // 2.0 quarters and then quartersToTime(2.0).
        double ticksToQuarters = 1.0 / score.TicksPerQuarter;
        System.Func<int, System.TimeSpan> tickToTime = ticks => quartersToTime(ticks * ticksToQuarters);

        var clicks = new List<NotePlayer.SynthNote>();
            
        foreach (var measure in score.TabMeasures)
        {
            // The loop steps Numerator beats from the measure start, and each click spans one
            // beat. The downbeat uses MIDI note 83 and the others 76, so a 3/4 measure gives 83,
            // 76, 76.
            var beatLengthInTicks = measure.Time.NumeratorInTicks(score.TicksPerQuarter);
            var beatTick = measure.MeasureStartTick;
            for (int beat = 0; beat < measure.Time.Numerator; beat++)
            {
                var beatStart = tickToTime(beatTick);
                beatTick += beatLengthInTicks;
                var beatEnd = tickToTime(beatTick);
                var click = new NotePlayer.SynthNote(TimeRange.FromStartAndEnd(beatStart, beatEnd), beat == 0 ? 83 : 76);
                clicks.Add(click);
            }
        }

        return clicks;
    }

    static List<NotePlayer.SynthNote> CreateNotes(MusicScoreTab score, System.Func<double, System.TimeSpan> quartersToTime)
    {
        double ticksToQuarters = 1.0 / score.TicksPerQuarter;
        System.Func<int, System.TimeSpan> tickToTime = ticks => quartersToTime(ticks * ticksToQuarters);

        var notes = new List<NotePlayer.SynthNote>();
        foreach (var tabEvent in score.TabEvents)
        {
            // Every note of a chord shares the event's onset-to-end range.
            var start = tickToTime(((MeasureTickable)tabEvent).OnsetTick);
            var end = tickToTime(((MeasureTickable)tabEvent).EndTick);

            foreach (var note in tabEvent.Frets.Notes)
            {
                if (note.StringAndFret.IsMuted)
                {
                    continue;
                }
                // The string index travels with the note.
                int midiNote = note.StringAndFret.ToMidi(score.Tuning);
                var synthNote = new NotePlayer.SynthNote(TimeRange.FromStartAndEnd(start, end), midiNote, note.StringAndFret.StringIndex);
                notes.Add(synthNote);
            }
        }
        return notes;
    }

    static List<List<NotePlayer.PitchBend>> CreateStringPitchBends(MusicScoreTab score, System.Func<double, System.TimeSpan> quartersToTime)
    {
        double ticksToQuarters = 1.0 / score.TicksPerQuarter;
        System.Func<int, System.TimeSpan> tickToTime = ticks => quartersToTime(ticks * ticksToQuarters);

        // One slot per open string, which stays null until a bend is found on that string.
        List<List<NotePlayer.PitchBend>> pitchBends = Enumerable.Repeat((List<NotePlayer.PitchBend>)null, score.Tuning.OpenStringMidiNotes.Length).ToList();
        foreach (var tabEvent in score.TabEvents)
        {
            var start = tickToTime(((MeasureTickable)tabEvent).OnsetTick);
            var end = tickToTime(((MeasureTickable)tabEvent).EndTick);

            foreach (var note in tabEvent.Frets.Notes)
            {
                if (note.StringAndFret.IsMuted || note.Bend == null)
                {
                    continue;
                }

                // A pre-bend or release on the bend selects the release amounts.
                var bendAmounts = note.Bend.Item != null ? NotePlayer.DefaultReleaseBendAmounts : NotePlayer.DefaultBendAmounts;
                var stringIndex = note.StringAndFret.StringIndex;
                if (pitchBends[stringIndex] == null)
                {
                    pitchBends[stringIndex] = new List<NotePlayer.PitchBend>();
                }

                var range = TimeRange.FromStartAndEnd(start, end);
                pitchBends[stringIndex].AddRange(NotePlayer.CreatePitchBends(NotePlayer.DefaultBendPointPositions.ToList(), bendAmounts.ToList(), (float)note.Bend.BendAlter, range));
            }
        }

        return pitchBends;
    }

    ISynth GetNoteSynth(int index)
    {
        return noteSynths[index];
    }

    ISynth GetClickSynth(int index)
    {
        // The index is ignored, because all clicks share a single synth.
        return clickSynth;
    }

    public void AllNotesOff()
    {
        // Silences the click synth and every note synth in the pool.
        clickSynth.AllNotesOff();
        foreach (var synth in noteSynths)
        {
            synth.AllNotesOff();
        }
    }
}
}
