/*
 * Shared note-count constants plus two helpers: one gates continuation behind a voice-range page,
 * the other places a pitch class in the octave nearest a range's middle.
 */
using System;
using UnityEngine;

public static class Constants
{
    public const int NumberOfNotesInOctave = 12;
    public const int HalfNumberOfNotesInOctave = 6;
    public const int NumberOfMidiNotes = 128;

    /// <summary>
    /// Calls callback(true) at once unless first voice calibration is pending and the current
    /// instrument is Voice; in that case the range page receives the callback.
    /// </summary>
    public static void TransposeTutorialGo(Action<bool> callback)
    {
        if (!IsSingingTutorialOnImprovedRangeMethod())
        {
            callback(true);
            return;
        }
        
        VoiceRangeGenericMenuPage<VoiceRangeMenuPage>.Show(LanleTor.Instance.GetExerciseSong().GetWelEvaluator(), callback);
    }
    
    public static int FindPitchClassInMiddle(int pitchClass, int lowNote, int highNote)
    {
        pitchClass = UnityEngine.Mathf.Clamp(pitchClass, 0, 11);
        lowNote = UnityEngine.Mathf.Clamp(lowNote, 0, 127);
        highNote = UnityEngine.Mathf.Clamp(highNote, 0, 127);
        int middleNote = (lowNote + highNote) / 2;
        int result = pitchClass;
        int closestDistance = int.MaxValue;
        // Ties keep the lower octave. For example, with class 4 and range 48–72 the midpoint is
        // 60; centres 58 and 70 give distances 2 and 10, so the result is 52.
        for (int i = pitchClass; i < 128; i += 12)
        {
            int centerNote = i + 6;
            int distance = UnityEngine.Mathf.Abs(centerNote - middleNote);
            if (distance < closestDistance)
            {
                result = i;
                closestDistance = distance;
            }
        }

        return result;
    }

    private static bool IsSingingTutorialOnImprovedRangeMethod()
    {
        var calibrationPending = !PrivarenSettings.IsFirstVoiceCalibrationDone;
        return calibrationPending && ProfileManager.CurrentInstrument == Instrument.Voice;
    }
}
