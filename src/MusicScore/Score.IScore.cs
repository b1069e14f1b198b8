// The half of the game's Score that serves MusicRepresentations.IScore (the interface Score shares with GpFile).
using System;
using System.Linq;

namespace MusicScore
{
    public partial class Score : MusicRepresentations.IScore
    {
        /// <summary>A part with string tuning (and no drums) can be shown as standard notation or tablature.</summary>
        public bool IsPossibleToSwitchStaves(int staffIndex)
        {
            return Parts[staffIndex].StringTuning != null && !Parts[staffIndex].ContainsPercussion;
        }

        public int CapoHeight(int staffIndex)
        {
            var tuning = Parts[staffIndex].StringTuning;
            return tuning != null ? tuning.Capo : 0;
        }

        public string GetTrackName(int trackIndex)
        {
            var partName = Parts[trackIndex].PartName;
            return partName != null ? partName.Value : null;
        }

        public bool IsDrumsTrack(int trackIndex)
        {
            return Parts[trackIndex].ContainsPercussion;
        }

        /// <summary>Open-string MIDI notes with capo for six string slots (-1 for missing strings); all -1 without a tuning.</summary>
        public sbyte[] GetTuningNotes(int staffIndex)
        {
            var tuning = Parts[staffIndex].StringTuning;
            return tuning != null ? tuning.GetOldFormat() : Enumerable.Repeat((sbyte)-1, 6).ToArray();
        }

        /// <summary>A time grid over the rolled-out measures; with alignment data, from its measure start times.</summary>
        MusicScoreTimeGrid MusicRepresentations.IScore.CreateTimeGrid(AlignmentMetaData alignmentMetadata, int trackIndex)
        {
            if (alignmentMetadata == null)
            {
                return new MusicScoreTimeGrid(this);
            }
            return new MusicScoreTimeGrid(this, alignmentMetadata.measureIndexes,
                alignmentMetadata.measureStartTimesInAudioSec.Select(seconds => TimeSpan.FromSeconds(seconds)).ToList());
        }
    }
}
