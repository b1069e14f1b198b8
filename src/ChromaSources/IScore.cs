// The game's score interface for the chroma/alignment analysis (ChromaSources), implemented by MusicScore.Score.
using System.Collections.Generic;
using MusicScore;

namespace ChromaSources
{
    public interface IScore
    {
        /// <summary>Tempo in beats per minute at the start of the score.</summary>
        int Tempo { get; }

        /// <summary>Measure indices in play order.</summary>
        int[] RolledOutMeasureIndices();

        /// <summary>Clears outTempos and fills it with the tempo changes (BPM) of the rolled-out measure.</summary>
        void GetTempoChangesInMeasure(int rolledOutMeasureIndex, List<float> outTempos);

        IEnumerable<ITrack> Tracks();

        /// <summary>The time signature of each stored measure.</summary>
        IEnumerable<ITimeSignature> Measures();
    }
}
