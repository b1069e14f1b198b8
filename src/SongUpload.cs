using ChromaSources;
using MusicScore;
using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// What the song editor opens (EditorUICanvas.ShowSong): a user song, its exercise (the score to
/// edit) and the backing track loaded for it (null until one is loaded). Made for a new empty song
/// or from an imported score, keeping the chosen track.
/// </summary>
public class SongUpload
{
    public Song Song { get; private set; }
    public ExerciseScoreData Exercise { get; private set; }
    public ReferenceCounted<BackingTrackSong> BackingTrack { get; private set; }

    /// <summary>The web source a transcribed song was made from (a SongFile name); null for other songs.</summary>
    public string SourceFileName { get; private set; }

    private SongUpload(Song song, ExerciseScoreData exercise)
    {
        Song = song;
        Exercise = exercise;
    }

    /// <summary>The score being edited; a Guitar Pro import is converted to a score.</summary>
    public Score Score
    {
        get
        {
            var gpExercise = Exercise as GpExerciseData;
            if (gpExercise != null)
            {
                return GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpExercise.GuitarProFile);
            }
            return ((XmlExerciseData)Exercise).MusicXmlScore;
        }
    }

    /// <summary>
    /// A song loaded for play, opened in the editor: its exercise and its backing track (the
    /// loaded data keeps owning the track; the editor takes its own reference).
    /// </summary>
    public static SongUpload FromLoadedSong(LoadedSongData loaded)
    {
        var upload = new SongUpload(loaded.Song, loaded.Exercise);
        upload.BackingTrack = loaded.BackingTrack;
        return upload;
    }

    /// <summary>A new user song for the instrument with an empty four-bar score.</summary>
    public static SongUpload CreateNewForInstrument(Instrument instrument)
    {
        var song = Song.CreateEmptyUserSong();
        song.Instrument = instrument;
        song.EFType = Song.EditableFormatType.MXL;
        var score = MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, instrument);
        return new SongUpload(song, new XmlExerciseData(song, score));
    }

    /// <summary>
    /// A new user song for the current instrument from an imported MusicXML score or Guitar Pro
    /// file, exercising the given track; its level is the difficulty estimate (rounded down).
    /// </summary>
    public static SongUpload CreateFromScoreMaintainingTrackIndex(IScore score, int trackIndex, float difficultyEstimate)
    {
        var song = Song.CreateEmptyUserSong();
        song.Instrument = ProfileManager.CurrentInstrument;
        song.ExerciseTrackId = trackIndex;
        song.Level = (int)difficultyEstimate;
        var gpFile = score as GpFile;
        if (gpFile != null)
        {
            song.EFType = Song.EditableFormatType.GP;
            return new SongUpload(song, new GpExerciseData(song, gpFile));
        }
        song.EFType = Song.EditableFormatType.MXL;
        return new SongUpload(song, new XmlExerciseData(song, (Score)score));
    }

    /// <summary>
    /// Marks the song as made from a transcription of sourceFileName: its meta says whether notes
    /// were transcribed, and whether as chords or as a melody (by the mode).
    /// </summary>
    public void StartTracking(string sourceFileName, bool transcribed, TranscriptionService.TranscriptionMode mode)
    {
        SourceFileName = sourceFileName;
        if (Song.SongMeta == null)
        {
            Song.SongMeta = new SongSongMeta();
        }
        Song.SongMeta.IsTranscribed = transcribed;
        Song.SongMeta.IsChordsTranscribed = transcribed && mode == TranscriptionService.TranscriptionMode.Chords;
        Song.SongMeta.IsMelodyTranscribed = transcribed && mode != TranscriptionService.TranscriptionMode.Chords
            && mode != TranscriptionService.TranscriptionMode.Undefined;
    }
}
