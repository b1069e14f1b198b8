/*
 * Wraps a Song and its score for editing. Every construction path turns the incoming IScore into a
 * Score, rebuilds the time sections from the alignment metadata, and then rebuilds the time grid.
 * The factory methods create empty, exercise-based or existing-song instances, and WithScore
 * replaces the score while keeping the song, the alignment and the entry snapshot.
 * PrepareForSaving writes part 0's tuning, capo, event counts and rehearsal-mark count into the
 * song. HasExerciseTrackChanged compares the exercise part with the snapshot taken on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using MusicScore;
using MusicRepresentations;
using Mathf = UnityEngine.Mathf;

public class EditableSong {
    public readonly Song OriginalSong;
    public readonly List<int> EventsInPartsUponEntry;       // used for detecting changes to measures
    public MusicScoreTimeGrid TimeGrid;

    public AlignmentMetaData AlignmentMetaDataInfo { get; private set; }
    public Score Score { get; private set; }
    public int ExerciseTrackId { get; private set; }
    public List<MusicScoreTimeSection> TimeSections { get; private set; }

    public bool IsOwnSong { get { return OriginalSong != null && OriginalSong.CurrentUserIsOwner; } }
    public bool IsCommunityEditedSong { get { return OriginalSong != null && ! OriginalSong.CurrentUserIsOwner; } }

    private EditableSong( Song song,  IScore score,  AlignmentMetaData alignmentMetaData = null,
                 List<int> eventsInPartsUponEntry = null ) {
        OriginalSong = song;
        // A Score passes through unchanged, a GpFile goes through the Guitar Pro converter, and
        // any other IScore reaches UnrecognisedScore, which throws NotImplementedException.
        Score = TypeHelpers.Match<Score, IScore, Score, GpFile>( score, ToScore, 
                         GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore, 
                         UnrecognisedScore );
        // song is dereferenced here, so every construction path needs a non-null song, even though
        // IsOwnSong checks for null.
        ExerciseTrackId = song.ExerciseTrackId;
        
        // A null argument falls back to the alignment stored on the song.
        AlignmentMetaDataInfo = alignmentMetaData ?? song.AlignmentMetaDataInfo;

        EventsInPartsUponEntry = eventsInPartsUponEntry;

        // Time sections and then the grid are built from Score and AlignmentMetaDataInfo, so both
        // calls must come after those are assigned.
        UpdateTimeSections();
        UpdateTimeGrid();
    }

    public static EditableSong CreateEmpty( Instrument  instrument ) {
         var aa = Song.CreateEmptyUserSong();
        aa.EFType = Song.EditableFormatType.MXL;
         Score bb;
        
        var gg = instrument;
        bb = MusicScore.Utilities.CreateDefaultEmptyScore( 4, 96, gg );
        return new EditableSong( aa, bb ); 
    }
    
    public static EditableSong CreateForExercise( IScore score,  int exerciseTrackId,  float level ) {
         var aa = Song.CreateEmptyUserSong();
        aa.EFType = Song.EditableFormatType.MXL;
        aa.ExerciseTrackId = exerciseTrackId;
        aa.Level = (int)level;
        
        return new EditableSong( aa, score );
    }


    /// <summary>
    /// With asNewSong the SongId is cleared on the caller's own Song object, and no entry snapshot
    /// is taken, so HasExerciseTrackChanged will report false.
    /// </summary>
    public static EditableSong FromExisting( IfVURaB  source,  bool asNewSong = false ) {
        if (asNewSong) {
            source.Song.SongId = null;
        }
        
        List<int>  eventsInPart = ! asNewSong ? GetEventsInPart( source.SongAndScore.OriginalScore, source.SongAndScore.ExerciseTrackId ) : null;
        return new EditableSong( source.Song, source.SongAndScore.OriginalScore,
                        null, eventsInPart );
    }

    private static List<int> GetEventsInPart( IScore  score, int trackId ) {
        var aa = TypeHelpers.Match<Score, IScore, Score, GpFile>( score, ToScoreForEvents, GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore, UnrecognisedScoreForEvents );
        // trackId indexes Parts directly, so an id past the last part throws.
        return GEaJDTf.GetEventsInPart( aa.Parts[trackId] );
    }

    /// <summary>
    /// Returns a new instance and leaves this one untouched; the entry snapshot carries over, so
    /// changes are still measured against the original.
    /// </summary>
    public EditableSong WithScore(  Score score ) {
        return new EditableSong( OriginalSong, score, AlignmentMetaDataInfo, EventsInPartsUponEntry );
    }

    public static implicit operator ExerciseDataNew( EditableSong editableSong ) {
        return new ExerciseDataNew( editableSong.OriginalSong, editableSong.Score );
    }

    public void UpdateTimeGrid() {
        TimeGrid = Score.CreateTimeGrid( AlignmentMetaDataInfo, 0 );
    }

    public void SetAlignmentMetaData(  AlignmentMetaData alignmentMetaData ) {
        AlignmentMetaDataInfo = alignmentMetaData;

        // Clearing also removes the alignment from the song at once. A non-null value only reaches
        // the song in PrepareForSaving.
        if (alignmentMetaData == null) {
            OriginalSong.AlignmentMetaDataInfo = null;
        }
        
        UpdateTimeSections();

        UpdateTimeGrid();
    }

    public void PrepareForSaving( SongAudioLink  audioLink,  bool  isTranscribedNow, MusicTyping.ChordContours  transcriptionType ) {
        OriginalSong.ExerciseTrackId = 0;               // only the track at index 0 is saved
        var pb = Score.Parts[0];

        OriginalSong.EFType = Song.EditableFormatType.MXL;
        OriginalSong.AlignmentMetaDataInfo = AlignmentMetaDataInfo;
        
        // Once transcribed, a song stays transcribed, but the flag is re-assigned by
        // transcriptionType. For example, a song marked chords and saved with Melody ends with
        // IsMelodyTranscribed true and IsChordsTranscribed false.
        bool isTranscribed = OriginalSong.SongMeta.IsChordsTranscribed || OriginalSong.SongMeta.IsMelodyTranscribed || isTranscribedNow;
        // Capo is parsed with int.Parse, so a non-numeric capo string throws FormatException.
        // Score.Parts.First() is the same part as pb.
        OriginalSong.SongMeta = new SongSongMeta {
            Tuning = pb.StaffDetails.OpenStringMidiNotes.Select( ToSbyte ).ToArray(),
            Capo = pb.StaffDetails.Capo != null ? int.Parse( Score.Parts.First().StaffDetails.Capo ) : 0,
            IsChordsTranscribed = isTranscribed && transcriptionType == MusicTyping.ChordContours.Chords,
            IsMelodyTranscribed = isTranscribed && transcriptionType == MusicTyping.ChordContours.Melody,
            EventsInParts = GEaJDTf.GetEventsInPart( 
                                            Score.Parts.First()        // only one track is supported, even for bass
                                          )
        };

        // PartCount is the number of measures in part 0 with a non-empty rehearsal mark; three
        // marked measures give 3.
        OriginalSong.AuxData = new Song.SongAuxData {
            PartCount = pb.Measures.Count( HasRehearsalMark )
        };
        
        OriginalSong.SongAudioLink = audioLink;
        
        // A link without a URL is kept but marked Unsupported, which makes ContainsAudio false.
        if (OriginalSong.SongAudioLink != null  &&  OriginalSong.SongAudioLink.AudioURL == null) {
            OriginalSong.SongAudioLink.AudioUrlType = SongAudioLink.AudioLinkType.Unsupported;
        }
        OriginalSong.ContainsAudio = OriginalSong.SongAudioLink != null  &&  OriginalSong.SongAudioLink.AudioUrlType != SongAudioLink.AudioLinkType.Unsupported;

        try {
             var ExerciseSong = LanleTor.Instance.GetExerciseSong();

            // Difficulty is computed for track 0 through the implicit ExerciseDataNew conversion
            // and floored, so 2.7 becomes level 2.
            OriginalSong.Level = Mathf.FloorToInt( ExerciseSong.CalculateTrackDifficulty( (ExerciseDataNew)this, 0, null ) );
        } catch( NotImplementedException ) {
            YLog.UnityLogger( YLog.Level.Error,  "Difficulty estimation not implemented for " + ProfileManager.CurrentInstrument );
            OriginalSong.Level = (int)DifficultyEstimates.NotCalculatedDifficultyEstimate;
        }
    }

    public bool HasExerciseTrackChanged() {
        // Without an entry snapshot (empty, exercise or as-new songs), the track always counts as
        // unchanged.
        if (EventsInPartsUponEntry == null) {
            return false;
        }
        
        // Uses this object's ExerciseTrackId, which PrepareForSaving does not reset; that method
        // only zeroes the song's copy.
        var aaa = GEaJDTf.GetEventsInPart (Score.Parts[ExerciseTrackId]);
        return ! aaa.SequenceEqual (EventsInPartsUponEntry);
    }

    private void UpdateTimeSections() {
        TimeSections = Score.CreateTimeSections( AlignmentMetaDataInfo, 0 );
    }

    private static Score ToScoreForEvents( Score score ) => score;

    private static Score UnrecognisedScoreForEvents( IScore  score ) {
        throw new NotImplementedException( "unrecognised score format" );
    }

    private static Score ToScore( Score score ) => score;

    private static Score UnrecognisedScore( IScore  score ) {
        throw new NotImplementedException( "unrecognised score format" );
    }

    private static sbyte ToSbyte( int value ) => (sbyte) value;
    /// <summary>
    /// Null and empty marks both count as no rehearsal mark.
    /// </summary>
    private static bool HasRehearsalMark( Measure measure ) => ! string.IsNullOrEmpty( measure.RehearsalMark );
}
