// Part of the game's Guitar Pro model: the half of GpFile that serves MusicRepresentations.IScore and the chroma analysis.
using System;
using System.Collections.Generic;
using System.Linq;
using ChromaSources;
using MusicRepresentations;
using MusicScore;

namespace PhoneGuitarTab.Tablature.GuitarPro
{
    public partial class GpFile : MusicRepresentations.IScore
    {
        /// <summary>The bytes the document was read from (GetFileData hands them on).</summary>
        public byte[] FileData { get; set; }

        public int TrackCount
        {
            get { return Body.Tracks.Length; }
        }

        int ChromaSources.IScore.Tempo
        {
            get { return Header.AdditionalInfo.Tempo; }
        }

        public bool IsPossibleToSwitchStaves(int staffIndex)
        {
            return !Body.Tracks[staffIndex].IsDrumsTrack;
        }

        public int CapoHeight(int staffIndex)
        {
            return Body.Tracks[staffIndex].CapoHeight;
        }

        public string GetTrackName(int trackIndex)
        {
            return Body.Tracks[trackIndex].Name;
        }

        public bool IsDrumsTrack(int trackIndex)
        {
            return Body.Tracks[trackIndex].IsDrumsTrack;
        }

        /// <summary>The number of strings of a track (e.g. 7 for a seven-string guitar).</summary>
        public int GetStringCount(int trackIndex)
        {
            return Body.Tracks[trackIndex].StringNumber;
        }

        public sbyte[] GetTuningNotes(int staffIndex)
        {
            return GuitarProFileTool.GetTuningNotes(Body.Tracks[staffIndex]);
        }

        public byte[] GetFileData()
        {
            return FileData;
        }

        /// <summary>Sections start at the measures carrying a marker; without alignment data the rolled-out measures are used.</summary>
        public List<MusicScoreTimeSection> CreateTimeSections(AlignmentMetaData alignmentMetadata = null, int trackIndex = 0)
        {
            var markers = Body.Measures.Select(measure => measure.PresenceMarker != null ? measure.PresenceMarker.Name : null).ToList();
            var measureIndexes = alignmentMetadata != null ? alignmentMetadata.measureIndexes : RolledOutMeasureIndices();
            return MusicScoreTimeSection.GetSections(markers, measureIndexes);
        }

        /// <summary>The time grid of the document converted to a score (whose measures are already rolled out).</summary>
        public MusicScoreTimeGrid CreateTimeGrid(AlignmentMetaData alignmentMetadata, int trackIndex = 0)
        {
            Score score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(this);
            return ((MusicRepresentations.IScore)score).CreateTimeGrid(alignmentMetadata, trackIndex);
        }

        /// <summary>Clears outTempos and adds the tempo changes of the first track's beats in the measure.</summary>
        void ChromaSources.IScore.GetTempoChangesInMeasure(int rolledOutMeasureIndex, List<float> outTempos)
        {
            outTempos.Clear();
            if (Body.Tracks.Length == 0)
            {
                return;
            }
            foreach (Beat beat in GuitarProFileTool.GetBeatsFromMeasure(Body, 0, rolledOutMeasureIndex))
            {
                if (beat.MixTableChange != null && beat.MixTableChange.Tempo != null)
                {
                    outTempos.Add(beat.MixTableChange.Tempo.NewValue);
                }
            }
        }

        IEnumerable<ITrack> ChromaSources.IScore.Tracks()
        {
            return Enumerable.Range(0, Body.Tracks.Length).Select(trackIndex => (ITrack)new GpChromaTrack(this, trackIndex));
        }

        IEnumerable<ITimeSignature> ChromaSources.IScore.Measures()
        {
            return Body.Measures.Cast<ITimeSignature>();
        }
    }
}
