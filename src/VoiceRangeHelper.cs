/*
 * Decides whether the voice range page is needed and picks an octave placement within a detected
 * range. Show reports true at once, without showing the page, unless the first voice calibration
 * is not done and the current instrument is Voice.
 */
using System;
using Drasaren.WelEvaluator;
using LanleTor;
using UnityEngine;

public static class VoiceRangeHelper
{
    public const int NumberOfNotesInOctave = 12;
    public const int HalfNumberOfNotesInOctave = 6;
    public const int NumberOfMidiNotes = 128;

    private static bool IsFirstTimeOnboarding()
    {
        return !PrivarenSettings.IsFirstVoiceCalibrationDone &&
                 (ProfileManager.CurrentInstrument == Instrument.Voice);
    }

    public static void Show(Action<bool> onRangeSpecified)
    {
        if (!IsFirstTimeOnboarding())
        {
            onRangeSpecified(true);
            return;
        }
        
        VoiceRangeGenericMenuPage<VoiceRangeMenuPage>.Show(LanleTor.Instance.GetExerciseSong().GetWelEvaluator(), onRangeSpecified);
    }

    public static int GetOctaveStartClosestToRangeCenter(int pitchClass, int minMidiNote, int maxMidiNote)
    {
        // Clamping keeps pitchClass between 0 and 11, so the loop runs at least once and the
        // result is never -1.
        pitchClass = Mathf.Clamp(pitchClass, 0, 11);
        minMidiNote = Mathf.Clamp(minMidiNote, 0, 127);
        maxMidiNote = Mathf.Clamp(maxMidiNote, 0, 127);
        
        int rangeCenter = (minMidiNote + maxMidiNote) / 2;
        
        int noteIndex = -1;
        int closestDifference = int.MaxValue;

        // Each note of the pitch class is tried, scoring it by how far the note six semitones
        // above it lies from the range center. For example, with pitchClass 0 and range 48–72 the
        // center is 60: i=48 gives 54 (6 away) and i=60 gives 66 (6 away). The strict comparison
        // keeps the lower note, 48.
        for (int i = pitchClass; i < NumberOfMidiNotes; i += NumberOfNotesInOctave)
        {
            int midSemitoneIndex = i + HalfNumberOfNotesInOctave;

            int difference = Mathf.Abs(midSemitoneIndex - rangeCenter);
            
            if (difference < closestDifference)
            {
                noteIndex    = i;
                closestDifference = difference;
            }
        }
        
        return noteIndex;
    }
}
