/*
 * Estimates the range of a voice from a stream of pitch samples. It keeps the peak salience seen
 * for each of the 128 MIDI notes and reports the lowest and highest notes whose peak is above a
 * threshold. That threshold follows the strongest sample so far, so weak notes can drop out of the
 * range later.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Class that estimates the range of a voice from stream of accepted pitch values.
/// </summary>
public class VoiceRangeCalibrator
{
    public int MinMidiValue { get; private set; }
    public int MaxMidiValue { get; private set; }
    public bool Initialized { get; private set; }

    private const int MidiNoteCount = 128;
    
    private const float MinimumActivityLevel = 0.5f;
    private const float SalienceThresholdFactor = 0.2f;

    private float[] noteSalience;
    private float maxSalience;
    private float salienceThreshold;

    /// Constructor.
    public VoiceRangeCalibrator()
    {
        noteSalience = new float[MidiNoteCount];
        Reset();
    }

    /// Resets the accumulated estimate for range.
    public void Reset()
    {
        for (int i = 0; i < noteSalience.Length; ++i)
            noteSalience[i] = 0.0f;

        maxSalience = 0f;
        salienceThreshold = 0.0f;
        MinMidiValue = 0;
        // Until the first estimate, the range covers 0 up to the maximum MIDI note.
        MaxMidiValue = MidiUtilities.MaximumMidiNoteNumber;
        Initialized = false;
    }
    
    
    /// Updates the range estimate through voice volume and pitch.
    public bool AddPitchValue(int midiValue, float salience, float activity)
    {
        // Samples at or below either the fixed activity floor or the current salience threshold
        // are rejected and return false.
        if (activity <= MinimumActivityLevel)
            return false;

        if (salience <= salienceThreshold)
            return false;

        bool rangeUpdated = false;
        if (salience > maxSalience)
        {
            maxSalience = salience;
            // The threshold grows with the cube of the peak salience. For a peak of 0.9 it is
            // 0.729 × 0.2 ≈ 0.146.
            salienceThreshold = Mathf.Pow(salience, 3) * SalienceThresholdFactor;
            rangeUpdated = true;
        }

        // Clamping keeps the sample inside the 128-entry salience array.
        midiValue = Mathf.Clamp(midiValue, 0, 127);

        if (salience > noteSalience[midiValue])
        {
            noteSalience[midiValue] = salience;
            rangeUpdated = true;
        }

        if (rangeUpdated)
            ComputeRange();

        return rangeUpdated;
    }

    
    /// Computes the overall range estimate from gathered voice values
    private void ComputeRange()
    {
        // These stay at -1 if no note is above the threshold.
        int lowest = -1;
        int highest = -1;

        for (int note = 0; note < noteSalience.Length; ++note)
        {
            float value = noteSalience[note];
            if (value > salienceThreshold)
            {
                if (lowest < 0)
                {
                    lowest = note;
                }

                highest = note;
            }
        }

        MinMidiValue = lowest;
        MaxMidiValue = highest;

        Initialized = true;
    }
}
