using System.Collections.Generic;

namespace MusicRepresentations
{
    /// <summary>
    /// The shared information between <see cref="MusicScore"/> and <see cref="AudioScore"/>.
    /// </summary>
    public interface IScore : ChromaSources.IScore
    {
        /// <summary>
        /// Number of tracks available to the track-index methods below.
        /// </summary>
        int TrackCount { get; }

        /// <summary>
        /// See if it is possible to switch staves (between Standard and Tab).
        /// </summary>
        /// <returns>True if possible, false otherwise.</returns>
        bool IsPossibleToSwitchStaves(int staffIndex);

        int CapoHeight(int staffIndex);

        string GetTrackName(int trackIndex);

        bool IsDrumsTrack(int trackIndex);

        /// <summary>
        /// Returns one signed note value per string of the given staff.
        /// </summary>
        sbyte[] GetTuningNotes(int staffIndex);

        byte[] GetFileData();

        /// <summary>
        /// The track index defaults to the first track.
        /// </summary>
        List<MusicScoreTimeSection> CreateTimeSections(AlignmentMetaData alignmentMetadata, int trackIndex = 0);

        MusicScoreTimeGrid CreateTimeGrid(AlignmentMetaData alignmentMetadata, int trackIndex = 0);
    }
}
