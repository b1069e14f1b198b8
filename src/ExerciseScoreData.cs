/*
 * Abstract base for a parsed exercise score, with subclasses for Guitar Pro files and MusicXML
 * scores. It keeps the selected track, strumming mode and alignment metadata. It also keeps a list
 * of time sections that is rebuilt from the subclass whenever the track or alignment changes.
 * Subclasses supply track details, sections, time grids, raw file bytes and mixdowns, and the base
 * uses MixDown to build random mixdowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using ChromaSources;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;
using UniRx;
using Privaren.Networking;

public abstract class ExerciseScoreData
{
    public List<MusicScoreTimeSection> TimeSections { get; private set; }

    /// <summary>
    /// Yields 0..Count-1; for example, three sections give [0, 1, 2]. TimeSections is null until a
    /// subclass constructor refreshes it.
    /// </summary>
    public int[] AllTimeSectionIndices {
        get { return Enumerable.Range(0, TimeSections.Count).ToArray(); }
        
    }

    public int ExerciseTrackId { get; set; }

    public StrummingDisplayMode StrummingDisplayMode { get; private set; }
    public AlignmentMetaData    AlignmentMetaDataInfo { get; private set; }

    public abstract int     TrackCount     { get; }
    public abstract IScore  ChromaSource   { get; }

    public abstract bool    IsPossibleToSwitchStaves  { get; }
    public abstract int     CapoHeight                { get; }
    public abstract string  GetTrackName(int trackIndex);
    public abstract bool    IsDrumsTrack(int trackIndex);
    public abstract sbyte[] GetTuningNotes();


    public abstract List<MusicScoreTimeSection> GetOriginalScoreTimeSections();
    public abstract void ProcessFingeringInformation();

    /// <summary>
    /// Picks one random track per original section and lets the subclass merge them into a new
    /// score. For example, four sections and three tracks give four indices, each in 0..2.
    /// </summary>
    public ExerciseScoreData CreateRandomMixdown() {
        List<MusicScoreTimeSection> allTimeSections = GetOriginalScoreTimeSections();
        int totalTimeSectionCount = allTimeSections.Count;
        List<int> timeSectionIndicesToKeep = GetRandomTrackIndices(TrackCount, totalTimeSectionCount);
        return MixDown(allTimeSections, timeSectionIndicesToKeep);
    }

    public void SetExerciseTrack(int trackId) {
        // Only ids at or above TrackCount are rejected here.
        if (trackId >= TrackCount) {
            throw new IndexOutOfRangeException();
        }
        this.ExerciseTrackId = trackId;
        ProcessFingeringInformation();
        RefreshTimeSections();
    }

    /// <summary>
    /// Sections are computed from the alignment data, so they are rebuilt whenever it changes.
    /// </summary>
    public void SetAlignmentMetaData(AlignmentMetaData alignmentMetaData) {
        AlignmentMetaDataInfo = alignmentMetaData;
        RefreshTimeSections();
    }

    /// <summary>
    /// Replaces the whole list, which also discards the single skill-test section built by
    /// InitializeTimeSections.
    /// </summary>
    protected void RefreshTimeSections() {
        TimeSections = GetOriginalScoreTimeSections();
    }

    /// <summary>
    /// Leaves TimeSections null; the subclass constructor must call InitializeTimeSections or
    /// RefreshTimeSections.
    /// </summary>
    protected ExerciseScoreData(Song exercise) {
        ExerciseTrackId      = exercise.ExerciseTrackId;
        StrummingDisplayMode = exercise.StrummingDisplayMode;
        AlignmentMetaDataInfo  = exercise.AlignmentMetaDataInfo;
    }

    protected ExerciseScoreData(int exerciseTrackId, StrummingDisplayMode strummingDisplayMode, AlignmentMetaData alignmentMetaData) {
        ExerciseTrackId      = exerciseTrackId;
        StrummingDisplayMode = strummingDisplayMode;
        AlignmentMetaDataInfo  = alignmentMetaData;
    }

    /// <summary>
    /// For skill tests, all sections collapse into one spanning the first section's first measure
    /// to the last section's last measure. For example, 0–7 and 8–15 become "Skill test" 0–15. This
    /// needs at least one section. The count compared and posted afterwards is the post-collapse
    /// count.
    /// </summary>
    protected void InitializeTimeSections(Song exercise) {
        RefreshTimeSections();
        if (exercise.IsSkillTest) {
            MusicScoreTimeSection section = new MusicScoreTimeSection("Skill test",
                                                                      TimeSections[0].FirstMeasureIndex, 
                                                                      TimeSections[TimeSections.Count - 1].LastMeasureIndex);
            TimeSections.Clear();
            TimeSections.Add(section);
        }
        if (exercise.SongId != null && exercise.AuxData.PartCount != TimeSections.Count) {
            // Runs only when the song has an id and its stored part count differs. The request is
            // sent with no callback, and the local AuxData is updated immediately without waiting
            // for a reply.
            ApiRequest request = new ApiRequest("/songs/{songId}/auxdata", HTTPMethods.Post);
            request.AddUrlSegment("songId", exercise.SongId);
            request.AddParameter("part_count", TimeSections.Count);
            request.Execute(null);
            exercise.AuxData.PartCount = TimeSections.Count;
        }
    }

    public abstract MusicScoreTimeGrid CreateTimeGrid(TimeSpan? audioOffset = null);

    public abstract byte[]             GetFileData();

    protected abstract ExerciseScoreData MixDown(List<MusicScoreTimeSection> timeSections, List<int> trackIndices);

    private static List<int> GetRandomTrackIndices(int trackCount, int count) {
        List<int> trackIndices = new List<int>(count);
        for (int i = 0; i < count; i++) {
            // Unity's integer Random.Range excludes the upper bound, so each index falls in
            // 0..trackCount-1.
            trackIndices.Add(UnityEngine.Random.Range(0, trackCount));
        }
        return trackIndices;
    }
}
