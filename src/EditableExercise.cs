/*
 * Wraps a Song and its Score for editing and derives time sections and a time grid from the
 * alignment metadata. Both derived values are rebuilt whenever the alignment changes. The factory
 * methods start a new empty exercise, build one for an assignment, or load an existing source.
 * Loading can snapshot the exercise track's events, which HasChangedSinceEntry later compares
 * against. UpdateSongMetaData writes tuning, transcription flags, part count, audio link and an
 * estimated difficulty back onto the wrapped song.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using UniRx;

using LSG;

using MusicScore;

using Analysis;

using Drasaren.WelEvaluator;

/// This class encapsulates relatively expensive time grid calculations. So do not generate it repeatedly (e.g. during Update / UpdateFixed).
public class EditableExercise
{
    public readonly Song OriginalSong;
    public           MusicScoreTimeGrid   TimeGrid;
    
    public readonly List<int> EventsInPartsUponEntry; // readonly, because, this is intended to encapsulated the state upon entry... - DO NOT modify after constructor.
    
    /// <summary>
    /// Score and AlignmentMetaDataInfo must be assigned before CreateTimeSections and
    /// CreateTimeGrid run, since both read them; a null alignment falls back to the song's own.
    /// </summary>
    EditableExercise(Song song, Score score, AlignmentMetaData alignmentMetaData = null, List<int> eventsInPartsUponEntry = null)
    {
        OriginalSong = song;
        Score = score;
        ExerciseTrackId = song.ExerciseTrackId;
        AlignmentMetaDataInfo = alignmentMetaData ?? song.AlignmentMetaDataInfo;
        EventsInPartsUponEntry = eventsInPartsUponEntry;
        CreateTimeSections();
        CreateTimeGrid();
    }

    #region Properties
    public AlignmentMetaData AlignmentMetaDataInfo { get; private set; }

    public MusicScore.Score Score { get; private set; }

    public int ExerciseTrackId { get; private set; }

    public List<MusicScoreTimeSection> TimeSections { get; private set; }

    /// <summary>
    /// False when there is no original song.
    /// </summary>
    public bool IsOwnSong { get { return OriginalSong != null && OriginalSong.CurrentUserIsOwner;} }        

    #endregion


    // The instrument (without score).
    public static EditableExercise CreateNew(Instrument instrument)
    {
        var song = Song.CreateEmptyUserSong(instrument);
        song.EFType = Song.EditableFormatType.MXL;
        var score = MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, instrument);
        
        return new EditableExercise(song, score);
    }        

    // For assignment-exercises:
    public static EditableExercise CreateForAssignment(Score score, int exerciseTrackId, Instrument instrument, float level)
    {
        var mus = Song.CreateEmptyUserSong(instrument);
        mus.EFType = Song.EditableFormatType.MXL;
        mus.ExerciseTrackId = exerciseTrackId;
        // The cast truncates toward zero, so a level of 2.9 becomes 2.
        mus.Level = (int) level;
        return new EditableExercise(mus, score);
    }

    public static EditableExercise LoadFrom(IfVURaB source, bool hideRepStructure = false)
    {
        // Hiding the structure clears SongId and leaves the snapshot null, so HasChangedSinceEntry
        // will then always report false.
        if (hideRepStructure)
        {
            source.Song.SongId = null;
        }

        var score = source.SongAndScore.Score;
        var track = source.Song.ExerciseTrackId;

        // The snapshot is taken from the exercise track's part, the same part HasChangedSinceEntry
        // reads later.
        var rep   = hideRepStructure ? null : GEaJDTf.GetEventsInPart(score.Parts[track]);
        return new EditableExercise(source.Song, source.SongAndScore.Score, eventsInPartsUponEntry: rep);
    }

    /// If no alignment meta defined, inherits.
    public EditableExercise CreatePendingInheritedWith(Score updatedScore)
    {
        // The new instance reuses the same OriginalSong and the same snapshot list, so change
        // detection still compares against the state at first entry.
        return new EditableExercise(OriginalSong, updatedScore, AlignmentMetaDataInfo, EventsInPartsUponEntry);
    }

    public static implicit operator ExerciseDataNew(EditableExercise exercise)
    {
        // The conversion carries only the song and score; alignment and time grid are not passed
        // on.
        return new ExerciseDataNew(exercise.OriginalSong, exercise.Score, null);
    }

    public void CreateTimeGrid()
    {
        TimeGrid = Score.CreateTimeGrid(AlignmentMetaDataInfo, 0);
    }

    public void UpdateAlignment(AlignmentMetaData alignmentMetaDataInfo)
    {
        AlignmentMetaDataInfo = alignmentMetaDataInfo;

        // Only a null alignment is written to the song here; a non-null one reaches the song in
        // UpdateSongMetaData.
        if (alignmentMetaDataInfo == null)
        {
            this.OriginalSong.AlignmentMetaDataInfo = null;
        }

        // Sections and grid both depend on the alignment just set, so both are recomputed.
        CreateTimeSections();
        CreateTimeGrid();
    }

    public void UpdateSongMetaData(SongAudioLink audioLink, bool forceTranscribed, MusicTyping.ChordContours transcriptionType)
    {
        // The track is reset to 0 and part 0 is read, so the metadata describes the first part.
        this.OriginalSong.ExerciseTrackId = 0;
        var part = Score.Parts[0];

        this.OriginalSong.EFType = Song.EditableFormatType.MXL;
        this.OriginalSong.AlignmentMetaDataInfo = AlignmentMetaDataInfo;

        // Flags survive only if a transcription existed or is forced, and only the requested type
        // is set: a song with chords transcribed, updated with Melody, ends with only
        // IsMelodyTranscribed true.
        bool convert  = this.OriginalSong.SongMeta.IsChordsTranscribed || this.OriginalSong.SongMeta.IsMelodyTranscribed || forceTranscribed;
        var  tuning   = part.StringTuning;
        this.OriginalSong.SongMeta = new SongSongMeta
        {
            Tuning = tuning.GetOldFormat(),
            Capo     = tuning.Capo,
            IsChordsTranscribed      = convert && transcriptionType == MusicTyping.ChordContours.Chords,
            IsMelodyTranscribed      = convert && transcriptionType == MusicTyping.ChordContours.Melody,
            EventsInParts            = GEaJDTf.GetEventsInPart(Score.Parts.First())
        };

        // PartCount counts measures carrying a rehearsal mark, e.g. marks on 3 measures give 3.
        int p = part.Measures.Count(measure => !string.IsNullOrEmpty(measure.RehearsalMark));
        this.OriginalSong.AuxData = new Song.SongAuxData { PartCount = p};

        this.OriginalSong.SongAudioLink = audioLink;
        // A link with no URL is marked Unsupported, which makes ContainsAudio false below.
        if (this.OriginalSong.SongAudioLink != null && this.OriginalSong.SongAudioLink.AudioURL == null)
        {
            this.OriginalSong.SongAudioLink.AudioUrlType = SongAudioLink.AudioLinkType.Unsupported;
        }
        this.OriginalSong.ContainsAudio   = this.OriginalSong.SongAudioLink != null && this.OriginalSong.SongAudioLink.AudioUrlType != SongAudioLink.AudioLinkType.Unsupported;

        try
        {
            var resultz = new ExerciseDataNew(this.OriginalSong, Score, null);
            var evaluationInput = resultz.ToExerciseEvents(null, null, false, null);
            // Math.Round uses round-half-to-even by default, so an estimate of 2.5 gives level 2
            // and 3.5 gives 4.
            this.OriginalSong.Level = (int)Math.Round((double)ExerciseDifficulty.GetExerciseDifficulty(evaluationInput, null, null));
        }
        catch (NotImplementedException)
        {
            // Only NotImplementedException falls back to the not-calculated estimate; any other
            // exception propagates to the caller.
            YLog.UnityLogger(YLog.Level.Warning, "Difficulty estimation not implemented for " + ProfileManager.CurrentInstrument);
            this.OriginalSong.Level = (int) DifficultyEstimates.NotCalculatedDifficultyEstimate;
        }
    }

    public bool HasChangedSinceEntry()
    {
        // Without a snapshot no change is reported.
        if (EventsInPartsUponEntry == null)
            return false;

        var curr = GEaJDTf.GetEventsInPart(Score.Parts[ExerciseTrackId]);
        // The comparison is element by element in order, so reordered events count as a change.
        return !EventsInPartsUponEntry.SequenceEqual(curr);
    }

    void CreateTimeSections()
    {
        TimeSections = Score.CreateTimeSections(AlignmentMetaDataInfo, 0);
    }
}
