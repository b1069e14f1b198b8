using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TrainingMelodyChain : TrainingPhraseInfo
{
    public MelodyChaining ChainingType { get; set; }
    public List<TrainingMelodyChainMidiInfo> MidiNotes { get; set; }
}

public class TrainingMelodyChainMidiInfo
{
    const int BestCMidiNote = 60;
    
    public TrainingMelodyChainMidiNoteType Type { get; set; }
    public int MidiOffset { get; set; }
    
    /// <summary>
    /// Static ignores the range and builds on MIDI 60. Unknown types take that path too.
    /// </summary>
    public int GetMidiValue(int lowestMidiValue, int heighestMidiValie)
    {
        switch (Type)
        {
            default:
            case TrainingMelodyChainMidiNoteType.Static:
                return BestCMidiNote + MidiOffset;
            case TrainingMelodyChainMidiNoteType.RelativeToDeviationCenter:
                return Utils.ClosestValueInScale(VoiceInfo.Scale.Infinite, lowestMidiValue, heighestMidiValie) + MidiOffset;
        }
    }
}
