// The game's track interface for the chroma analysis (ChromaSources), implemented by MusicScore.Part.
using System.Collections.Generic;

namespace ChromaSources
{
    public interface ITrack
    {
        /// <summary>False for tracks without pitch content (drums).</summary>
        bool HasChroma();

        /// <summary>The notes of a stored measure; onsets and durations in quarter notes from the measure start.</summary>
        IEnumerable<INote> NotesForMeasure(int measure);
    }
}
