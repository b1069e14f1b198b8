using System;

/// <summary>
/// A note to detect on its own (a sung or played MIDI note), outside a song: from its start for
/// Duration, with the intonation tolerance (semitones) the caller asked for. ToExerciseEvent puts it
/// on the first string of the voice's open notes, as the singing evaluation reads it.
/// </summary>
public class SingleNoteEvent
{
    public static readonly TimeSpan Duration = TimeSpan.FromSeconds(1);

    public readonly int MidiNote;
    public readonly TimeSpan Start;
    public readonly float Tolerance;

    private SingleNoteEvent(int midiNote, TimeSpan start, float tolerance)
    {
        MidiNote = midiNote;
        Start = start;
        Tolerance = tolerance;
    }

    /// <summary>The note starts startSeconds in, moved later by the input latency.</summary>
    public static SingleNoteEvent Create(int midiNote, TimeSpan latencyCompensation, float startSeconds, float tolerance)
    {
        return new SingleNoteEvent(midiNote, TimeSpan.FromSeconds(startSeconds) + latencyCompensation, tolerance);
    }

    public ExerciseEvent ToExerciseEvent(ExerciseEvent previousEvent)
    {
        var exerciseEvent = ExerciseEventNonFrets.ChangeStringFretPairTo(
            MidiNote, Instrument.Voice.GetStandardOpenStringNotes(), (float)Start.TotalSeconds, (float)Duration.TotalSeconds);
        exerciseEvent.type = Drasaren.WelEvaluator.ExerciseEventType.singleNote;
        return new ExerciseEvent(exerciseEvent, previousEvent, false);
    }
}
