/*
 * Shows a returning user the new range in the previous-results panel, and a first-time user the
 * result text. A reset hides that panel as well.
 */
using System;
using UnityEngine;

public class VoiceRangeMenuPage : VoiceRangeGenericMenuPage<VoiceRangeMenuPage>
{
    [SerializeField]
    private VoiceRangePreviousResults previousRange;

    /// <summary>
    /// Replaces the base version completely, without calling it.
    /// </summary>
    protected override void CalibrationCompleted(int lowestMidi, int highestMidi)
    {
        minMidiValue = lowestMidi;
        maxMidiValue = highestMidi;

        int octave = MidiUtilities.GetMidiNoteOctave(highestMidi);
        string high = NoteNames.MidiNoteToCommonNoteName(highestMidi) + octave;
        octave = MidiUtilities.GetMidiNoteOctave(lowestMidi);
        string low = NoteNames.MidiNoteToCommonNoteName(lowestMidi) + octave;

        // When a calibration was saved before, the new range goes to previousRange and the
        // formatted low and high strings go unused.
        if (UserPrefs.IsFirstVoiceCalibrationDone)
        {
            previousRange.Show(lowestMidi, highestMidi);
        }
        else
        {
            resultLabel.text = String.Format(resultText, low, high);
            result.SetActive(true);
        }
    }

    public override void ResetPressed()
    {
        if(previousRange != null)
        {
            // Hidden before the base reset clears the rest of the page.
            previousRange.gameObject.SetActive(false);
        }
        base.ResetPressed();
    }
}
