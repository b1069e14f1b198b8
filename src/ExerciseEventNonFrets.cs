/*
 * Builds standalone events with no score reference, each either targeting string 0 with a given
 * pitch or copying a given fret array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;
using Drasaren.WelEvaluator;

internal class ExerciseEventNonFrets : ExerciseEventBase
{
    internal ExerciseEventNonFrets() : base(null)
    {
    }

    public static ExerciseEventNonFrets ChangeStringFretPairTo(int absolutePitchInSemitones, IList<sbyte> openStringNotes)
    {
        ExerciseEventNonFrets res = new ExerciseEventNonFrets();
        // The fret is the pitch minus the open note of string 0, e.g. pitch 64 on an open note of
        // 40 gives fret 24; the event starts at one second and lasts one second.
        res.frets[0] = (sbyte)(absolutePitchInSemitones - openStringNotes[0]); //0 is index of targeted string.
        res.actions[0] = ActionType.U;
        res.fingers[0] = 1;
        res.time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        return res;
    }
    /// <summary>
    /// A call passing just a pitch and open notes binds to the overload above, because C# prefers
    /// the candidate that needs no default arguments; this one is reached when t or timeSpanSec is
    /// given.
    /// </summary>
    public static ExerciseEventNonFrets ChangeStringFretPairTo(int tunedPitch, IList<sbyte> openStringNotes, float t = 0f, float timeSpanSec = 1f)
    {
        ExerciseEventNonFrets res = new ExerciseEventNonFrets();
        res.frets[0] = (sbyte)(tunedPitch - openStringNotes[0]); //0 is index of targeted string.
        res.actions[0] = ActionType.U;
        res.fingers[0] = 1;
        res.time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(t), TimeSpan.FromSeconds(timeSpanSec));
        return res;
    }

    public static ExerciseEventNonFrets ChangeStringFretPairTo(sbyte[] frets, TimeSpan exerciseStartTime, TimeSpan exerciseEndTime)
    {
        ExerciseEventNonFrets ee = new ExerciseEventNonFrets();
        // Frets beyond the six slots are dropped and missing ones stay -1; strings left at -1 have
        // no pitch even though they are filled with action S and finger 1.
        Array.Copy(frets, ee.frets, Math.Min(frets.Length, ee.frets.Length));
        ee.actions.Fill(ActionType.S);
        ee.fingers.Fill((sbyte)1);
        ee.time = TimeRange.FromStartAndEnd(exerciseStartTime, exerciseEndTime);
        return ee;
    }
}
