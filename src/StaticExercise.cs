using System;
using Drasaren.WelEvaluator;

/// <summary>
/// An exercise event written directly (frets, actions, time, name), not read from a score; used by
/// the mini games and the calibrations. GetEventData turns it into the ExerciseEvent the
/// evaluator loads.
/// </summary>
internal class StaticExercise : ExerciseEventBase
{
    public StaticExercise() : base(null)
    {
    }

    public ExerciseEvent GetEventData(ExerciseEvent previousEvent)
    {
        return new ExerciseEvent(this, previousEvent, true);
    }

    /// <summary>
    /// One note for an instrument without frets (a keyboard's key, a drum pad): put on string 0 at
    /// the fret that reaches the note from the instrument's lowest open note, lasting a second from
    /// one second in. A negative note makes a percussive event (no pitched string).
    /// </summary>
    public static StaticExercise CreateMidiOrPercussionNoteEventData(int midiNote, Instrument instrument)
    {
        var exercise = new StaticExercise();
        exercise.time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        exercise.actions.Fill(ActionType.S);
        if (midiNote >= 0)
        {
            sbyte[] openNotes = instrument.GetStandardOpenStringNotes();
            exercise.frets[0] = (sbyte)(midiNote - openNotes[0]);
        }
        return exercise;
    }
}
