/*
 * Describes a melody-chain task as a chaining mode plus a list of notes. Each note turns into a
 * MIDI value by adding its offset either to MIDI 60 or to the C nearest the centre of the given
 * voice range.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TrainingPhraseInfo = MinigameTaskBase;
using MelodyChaining = ChainingType;
using TrainingMelodyChainMidiNoteType = MelodyListNoteType;

public class TrainingMelodyChain : TrainingPhraseInfo
{
    /// <summary>
    /// Chooses how TrainingScorekeeper ends chains: after voice silence or after a gap in timing
    /// hits.
    /// </summary>
    public MelodyChaining ChainingType { get; set; }
    public List<TrainingMelodyChainMidiInfo> MidiNotes { get; set; }
}

public class TrainingMelodyChainMidiInfo
{
    const int BestCMidiNote = 60;
    
    public TrainingMelodyChainMidiNoteType Type { get; set; }
    /// <summary>
    /// Semitones added to whichever base GetMidiValue picks.
    /// </summary>
    public int MidiOffset { get; set; }
    
    /// <summary>
    /// Static ignores the range and builds on MIDI 60. Unknown types take that path too.
    /// </summary>
    public int GetMidiValue(int lowestMidiValue, int heighestMidiValie)
    {
        switch (Type)
        {
            default:
            case TrainingMelodyChainMidiNoteType.C:
                return BestCMidiNote + MidiOffset;
            case TrainingMelodyChainMidiNoteType.OffsetFromBase:
                return VoiceRangeHelper.GetOctaveStartClosestToRangeCenter(0, lowestMidiValue, heighestMidiValie) + MidiOffset;
        }
    }
}
