/*
 * Guitar Pro variant of the exercise score, wrapping a GpFile. Track names, tuning, capo, sections
 * and time grids are all read from that file for the current ExerciseTrackId. The original bytes
 * are kept only when an instance is built from bytes, and a mixdown yields a new instance whose
 * only relevant track is 0.
 */
using System;
using System.Collections.Generic;
using ChromaSources;
using PhoneGuitarTab.Tablature.GuitarPro;

public class GpExerciseData : ExerciseScoreData
{
    private readonly byte[] fileData;

    public readonly GpFile GuitarProFile;

    /// <summary>
    /// Used by ExerciseDataFetcher. fileData stays null here, so GetFileData throws for such
    /// instances.
    /// </summary>
    public GpExerciseData(Song exercise, GpFile guitarProFile) : base(exercise) {
        GuitarProFile = guitarProFile;
        InitializeTimeSections(exercise);
    }

    /// <summary>
    /// Chains to the constructor above, so sections and the aux-data sync run before the raw bytes
    /// are stored.
    /// </summary>
    public GpExerciseData(Song exercise, byte[] data) : this(exercise, GuitarProFileTool.ImportGuitarProData(data)) {
        fileData = data;
    }

    /// <summary>
    /// Skips the skill-test collapse and the part-count sync; sections are simply built from the
    /// file.
    /// </summary>
    public GpExerciseData(GpFile guitarProFile, int exerciseTrackId, StrummingDisplayMode strummingDisplayMode = StrummingDisplayMode.Off, AlignmentMetaData alignmentMetaData = null) : base(exerciseTrackId, strummingDisplayMode, alignmentMetaData) {
        GuitarProFile = guitarProFile;
        RefreshTimeSections();
    }

    public override int TrackCount {
        get { return GuitarProFile.Body.Tracks.Length; }
    }

    public override IScore ChromaSource {
        get { return GuitarProFile; }
    }

    public override bool IsPossibleToSwitchStaves {
        get { return false; }
    }

    public override int CapoHeight {
        get { return GuitarProFile.CapoHeight(ExerciseTrackId); }
    }

    public override string GetTrackName(int trackIndex) {
        return GuitarProFile.Body.Tracks[trackIndex].Name;
    }

    public override bool IsDrumsTrack(int trackIndex) {
        return GuitarProFile.Body.Tracks[trackIndex].IsDrumsTrack;
    }

    public override sbyte[] GetTuningNotes() {
        return GuitarProFileTool.GetTuningNotes(GuitarProFile, ExerciseTrackId);
    }

    public override List<MusicScoreTimeSection> GetOriginalScoreTimeSections() {
        return GuitarProFile.CreateTimeSections(AlignmentMetaDataInfo, ExerciseTrackId);
    }

    public override void ProcessFingeringInformation() {
        List<Beat> allBeatsFromTrack = GuitarProFileTool.GetAllBeatsFromTrack(GuitarProFile, ExerciseTrackId);
        TabFingers.ProcessFingers(allBeatsFromTrack);
    }

    /// <summary>
    /// Aligned grids are returned unchanged and ignore audioOffset. Unaligned grids have every
    /// audio sync point shifted by the offset, or by zero when it is null.
    /// </summary>
    public override MusicScoreTimeGrid CreateTimeGrid(TimeSpan? audioOffset = null) {
        MusicScoreTimeGrid musicScoreTimeGrid = GuitarProFile.CreateTimeGrid(AlignmentMetaDataInfo, ExerciseTrackId);
        if (AlignmentMetaDataInfo != null) {
            return musicScoreTimeGrid;
        }
        musicScoreTimeGrid.OffsetAllAudioSyncPoints(audioOffset ?? TimeSpan.Zero);
        return musicScoreTimeGrid;
    }

    public override byte[] GetFileData() {
        if (fileData == null) {
            throw new InvalidOperationException("Can't get file data for GpExerciseData, which was not imported");
        }
        return fileData;
    }

    protected override ExerciseScoreData MixDown(List<MusicScoreTimeSection> timeSections, List<int> trackIndices) {
        GpFile newGpFile = MusicScoreTimeSection.MixdownTracksFromSections(GuitarProFile, timeSections, trackIndices);
        // The merged file is addressed as track 0. Alignment metadata is not carried over, so the
        // new instance gets the default of null.
        return new GpExerciseData(newGpFile, 0, StrummingDisplayMode);
    }
}
