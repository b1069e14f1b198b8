/*
 * MusicXML variant of the exercise score, wrapping a Score whose parts act as tracks. Tuning comes
 * from the part's string tuning or, without one, from the current instrument's standard strings.
 * Time grids come from the score itself or from the alignment's measure start times. File data is
 * re-serialized and compressed on demand rather than kept from the download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChromaSources;
using MusicScore;

public class XmlExerciseData : ExerciseScoreData
{
    /// <summary>
    /// Only used to name the XML entry when GetFileData recompresses the score.
    /// </summary>
    private readonly string fileName;

    public readonly Score MusicXmlScore;

    public XmlExerciseData(Song exercise, Score score, string fileName = null) : base(exercise) {
        MusicXmlScore = score;
        this.fileName = fileName;
        InitializeTimeSections(exercise);
    }
    
    public XmlExerciseData(Score score, int exerciseTrackId, StrummingDisplayMode strummingDisplayMode = StrummingDisplayMode.Off, AlignmentMetaData alignmentMetaData = null) : base(exerciseTrackId, strummingDisplayMode, alignmentMetaData) {
        MusicXmlScore = score;
        RefreshTimeSections();
    }

    public override int TrackCount {
        get { return MusicXmlScore.Parts.Count; }
    }

    public override IScore ChromaSource {
        get { return MusicXmlScore; }
    }

    public override bool IsPossibleToSwitchStaves {
        // Staff switching is offered only for a part with exactly two staves.
        get { return MusicXmlScore.Parts[ExerciseTrackId].StaffCount == 2; }
    }

    /// <summary>
    /// The capo of the part's string tuning; 0 without a tuning.
    /// </summary>
    public override int CapoHeight {
        get {
            int result = 0;
            result = MusicXmlScore.CapoHeight(ExerciseTrackId);
            return result;
        }
    }

    public override string GetTrackName(int trackIndex) {
        return MusicXmlScore.Parts[trackIndex].PartName.Value;
    }

    public override bool IsDrumsTrack(int trackIndex) {
        // MusicXML parts are never reported as drum tracks.
        return false;
    }

    public override sbyte[] GetTuningNotes() {
        Part part = MusicXmlScore.Parts[ExerciseTrackId];
        if (part.StringTuning != null) {
            int[] openStringMidiNotes = part.StringTuning.OpenStringMidiNotes.ToArray();
            // The capo raises every open string. For example, an open note of 40 with capo 2
            // becomes 42 before the values are narrowed to sbyte.
            if (part.StringTuning.Capo != 0) {
                int capo = part.StringTuning.Capo;
                openStringMidiNotes = Array.ConvertAll(openStringMidiNotes, (Converter<int, int>)(arg => arg + capo));
            }
            return openStringMidiNotes.Select((Func<int, sbyte>)(arg => (sbyte)arg)).ToArray();
        }
        return ProfileManager.CurrentInstrument.GetStandardOpenStringNotes();
    }

    public override List<MusicScoreTimeSection> GetOriginalScoreTimeSections() {
        // Sections named by the part's rehearsal marks, over the aligned measures or, without
        // alignment data, the rolled-out ones.
        return MusicXmlScore.CreateTimeSections(AlignmentMetaDataInfo, ExerciseTrackId);
    }

    public override void ProcessFingeringInformation() {
        Utilities.CopyFingerInfoForNotesInPart(MusicXmlScore.Parts[ExerciseTrackId]);
    }

    /// <summary>
    /// With alignment data, the grid is built from its measure indices and start times, converted
    /// from seconds to TimeSpan, and audioOffset is ignored. Without it, the score's own timing is
    /// used and then shifted by the offset, or by zero when it is null.
    /// </summary>
    public override MusicScoreTimeGrid CreateTimeGrid(TimeSpan? audioOffset = null) {
        MusicScoreTimeGrid musicScoreTimeGrid;
        if (AlignmentMetaDataInfo == null) {
            musicScoreTimeGrid = new MusicScoreTimeGrid(MusicXmlScore);
            musicScoreTimeGrid.OffsetAllAudioSyncPoints(audioOffset ?? TimeSpan.Zero);
        }
        else {
            musicScoreTimeGrid = new MusicScoreTimeGrid(MusicXmlScore, AlignmentMetaDataInfo.measureIndexes, AlignmentMetaDataInfo.measureStartTimesInAudioSec.Select(seconds => TimeSpan.FromSeconds(seconds)).ToList());
        }
        return musicScoreTimeGrid;
    }

    public override byte[] GetFileData() {
        var xmlContent    = MusicXmlScore.GetXmlBytes();
        // An empty or null fileName falls back to "content.xml"; otherwise "song" becomes
        // "song.xml".
        string xmlFileName = (!string.IsNullOrEmpty(fileName) ? (fileName + ".xml") : "content.xml");
        return Utilities.CompressMusicXmlToMxl(xmlFileName, xmlContent);
    }

    protected override ExerciseScoreData MixDown(List<MusicScoreTimeSection> timeSections, List<int> trackIndices) {
        Score newScore = MusicScoreTimeSection.MixdownTracksFromSections(MusicXmlScore, timeSections, trackIndices);
        // As in the Guitar Pro variant, the mixed score is addressed as part 0 and alignment
        // metadata is not carried over.
        return new XmlExerciseData(newScore, 0, StrummingDisplayMode);
    }
}
