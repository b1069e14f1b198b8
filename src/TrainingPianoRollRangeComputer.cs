/*
 * Finds the view rectangle for a piano roll built from a set of training steps, with time on the x
 * axis and MIDI pitch on the y axis. RecomputePianoRollRange walks every MIDI entry of every step
 * and resolves its pitch through TrainingPianoRollMidiValue.GetMidiValue against the
 * PrivarenSettings voice range. It then widens the pitch bounds by a margin and clamps them to
 * MIDI's 0 to 127. The step and message classes only hold data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class TrainingPianoRollRangeComputer : MinigameTaskBase
{
    public List<TrainingPianoRollStepVisualization> Steps { get; set; }

    public Rect RecomputePianoRollRange (float bottomTopMargin, float endMargin)
    {
        // Negative values mark the pitch bounds as not yet set, and the first entry seen replaces
        // them.
        var lowestMidiValue = -1f;
	    var highestMidiValue = -1f;
        var totalDuration = 0.0f;
        
        for(var i = 0 ; i < Steps.Count ; i++)
        {
            var step = Steps [i];
         
            if(step.MidiInfo == null || step.MidiInfo.Count == 0)
                continue;

            var stepDuration = 0.0f;
            
            for(var j = 0 ; j < step.MidiInfo.Count ; j++)
            {
                var info = step.MidiInfo [j];
                
                var lowestMidiValueInStep = info.GetMidiValue();
                var highestMidiValueInStep = info.GetMidiValue();
                var height = lowestMidiValueInStep;
                // When HarmonyOffset is non-zero, the entry spans both its own pitch and its
                // harmony pitch, and the bounds take whichever of the two is lower or higher.
                var hasHarmony = info.HarmonyOffset != 0;
                
                if(hasHarmony)
                {
                    var harmonyMidiValue = info.GetHarmonyMidiValue();
                    highestMidiValueInStep = height > harmonyMidiValue ? height : harmonyMidiValue;
                    lowestMidiValueInStep = height < harmonyMidiValue ? height : harmonyMidiValue;
                }
                
                stepDuration += info.Duration;
                            
                if(lowestMidiValue < 0 || lowestMidiValueInStep < lowestMidiValue)
                    lowestMidiValue = lowestMidiValueInStep;
                
                                
                if(highestMidiValue < 0 || highestMidiValueInStep > highestMidiValue)
                    highestMidiValue = highestMidiValueInStep;
            }
            
            // The width comes from the longest step's summed durations, not the total over all
            // steps, so steps of 4 s and 6 s give 6.
            totalDuration = Mathf.Max (totalDuration, stepDuration);
        }
              
        lowestMidiValue = Mathf.Max (0, lowestMidiValue - bottomTopMargin);
        highestMidiValue = Mathf.Min (127f, highestMidiValue + bottomTopMargin);
	  
	    // x starts at -endMargin and the width adds endMargin back, so the right edge sits at
	    // totalDuration; for example, margins of 2 and 1 over pitches 50 to 62 and 6 s give (-1,
	    // 48, 7, 16).
	    var newRange = new Rect (-endMargin, lowestMidiValue, totalDuration + endMargin, highestMidiValue - lowestMidiValue);
        
        return newRange;
    }
}

public class TrainingPianoRollStepVisualization
{
	public WorkoutStepType Type { get; set; }
	public string SectionTitle { get; set; }
	public List<TrainingPianoRollMidiValue> MidiInfo { get; set; }
    public List<TrainingPianoRollMessage> MessageInfo { get; set; }
}

public class TrainingPianoRollMidiValue
{
	public GridPositionMode Type { get; set; }
	public float NormalizedOffset { get; set; }
	public int MidiValue { get; set; }
	public int MidiOffset { get; set; }
    public float Duration { get; set; }
	public bool IsHidden { get; set; }
    public int HarmonyOffset { get; set; }

    /// <summary>
    /// Resolves a pitch from the entry's Type against the given range. With 48 and 72, Normalized
    /// at 0.5 gives 60, OffsetFromMiddle starts from (48+72)/2 = 60 using integer division, and
    /// OffsetFromTop subtracts MidiOffset from 72. Invalid and unknown types return 48.
    /// </summary>
    public int GetMidiValue(int lowestMidiNoteInStep, int highestMidiNoteInStep)
	{
        switch (Type)
        {
            case GridPositionMode.Invalid:
                return 48;
            case GridPositionMode.Normalized:
                var lengthOfMidiRange = highestMidiNoteInStep - lowestMidiNoteInStep;
                return lowestMidiNoteInStep + Mathf.RoundToInt(lengthOfMidiRange * NormalizedOffset);
            case GridPositionMode.OffsetFromBase:
                return lowestMidiNoteInStep + MidiOffset;
            case GridPositionMode.OffsetFromMiddle:
                var middle = (lowestMidiNoteInStep + highestMidiNoteInStep) / 2;
                return middle + MidiOffset;
            case GridPositionMode.OffsetFromTop:
                return highestMidiNoteInStep - MidiOffset;
            case GridPositionMode.OffsetFromBestC:
                var bestC = VoiceRangeHelper.GetOctaveStartClosestToRangeCenter(0, lowestMidiNoteInStep, highestMidiNoteInStep);
                return bestC + MidiOffset;
            case GridPositionMode.Absolute:
                return MidiValue;
            default:
                return 48;
        }
    }

    /// <summary>
    /// Uses the PrivarenSettings voice range instead of a per-step range, and this is the overload
    /// the range computation calls.
    /// </summary>
    public int GetMidiValue()
    {
        return GetMidiValue(PrivarenSettings.VoiceLowestMidiValue, PrivarenSettings.VoiceHighestMidiValue);
    }

	/// <summary>
	/// The harmony pitch is the resolved pitch plus HarmonyOffset, so a negative offset puts it
	/// below the main note.
	/// </summary>
	public int GetHarmonyMidiValue()
	{
	    var normalMidiValue = GetMidiValue();
		var harmonyOffset = HarmonyOffset;
	    
		var harmonyMidiValue = normalMidiValue + harmonyOffset;
		
		return harmonyMidiValue;
	}
}

public class TrainingPianoRollMessage
{
    public string Text { get; set; }
}
