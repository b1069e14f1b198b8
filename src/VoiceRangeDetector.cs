/*
 * Estimates a note range from pitch samples by keeping the loudest level seen for each MIDI note.
 * The range covers every note whose level exceeds a threshold tied to the overall peak. AddSample
 * filters out low-confidence and quiet samples, records the rest, and recomputes MinMidiValue and
 * MaxMidiValue whenever the peak or a note level rises. Reset restores the empty state.
 */
using UnityEngine;

public class VoiceRangeDetector
{
    private const int NumberOfMidiNotes = 128;
    
    private const float MinimumConfidence = 0.5f;
    private const float ThresholdFactor = 0.2f;

    private float[] noteLevels;
    private float peakLevel;
    private float levelThreshold;
    
    public int MinMidiValue {get; private set;}
    public int MaxMidiValue {get; private set;}
    public bool Initialized {get; private set;}
    
    public VoiceRangeDetector()
    {
        noteLevels = new float[NumberOfMidiNotes];
        Reset();
    }
    
    public void Reset()
    {
        for (int i = 0; i < noteLevels.Length; i++)
        {
            noteLevels[i] = 0;
        }

        peakLevel = 0;
        levelThreshold = 0;

        MinMidiValue = 0;
        // Before any accepted sample, the range spans from 0 to the maximum note.
        MaxMidiValue = MidiUtilities.MaximumMidiNoteNumber;
        
        Initialized = false;
    }
    
    public bool AddSample(int midiNote, float level, float confidence)
    {
        if (confidence <= MinimumConfidence)
            return false;
        
        if (level <= levelThreshold)
        {
            return false;
        }
        
        bool valueUpdated = false;

        if (level > peakLevel)
        {
            peakLevel = level;
            // The threshold is peak cubed times 0.2. For example, a peak of 0.8 gives 0.512 × 0.2
            // = 0.1024, and samples or notes at or below that are excluded.
            levelThreshold = Mathf.Pow(level, 3) * ThresholdFactor;
            
            valueUpdated = true;
        }

        // Out-of-range notes are clamped, so they count toward note 0 or note 127.
        midiNote = Mathf.Clamp(midiNote, 0, 127);
        
        if (level > noteLevels[midiNote])
        {
            noteLevels[midiNote] = level;
            valueUpdated = true;
        }

        if (valueUpdated)
        {
            UpdateRange();
        }

        return valueUpdated;
    }

    private void UpdateRange()
    {
        int minIndex = -1;
        int maxIndex = -1;

        for (int i =0; i < noteLevels.Length; i++)
        {
            float value = noteLevels[i];
            
            if (value > levelThreshold)
            {
                if (minIndex < 0)
                {
                    minIndex = i;
                }

                maxIndex = i;
            }
        }

        // If no note exceeds the threshold, both values become -1, while Initialized still becomes
        // true.
        MinMidiValue = minIndex;
        MaxMidiValue = maxIndex;
        
        Initialized = true;
    }
}
