using System;
using Privaren.Analysis;

/// <summary>
/// Everything loaded for one song before it is played: the song, its score (song and score) and
/// the exercise score data gameplay plays from it (its MusicXML score), the exercise events built
/// from it, the backing track, the crosstalk data of the backing track and the lyrics. The backing
/// track, crosstalk data and lyrics may be null (no audio, no lyrics). The backing track and the
/// crosstalk data are reference counted; disposing this releases its handles on them.
/// </summary>
public class LoadedSongData : IDisposable
{
    public LoadedSongData(Song song, ExerciseDataNew songAndScore, ReferenceCounted<BackingTrackSong> backingTrack, ExerciseData exercise, ReferenceCounted<SpectrumFilePreloader> crosstalkData, LyricsFile lyricsFile)
    {
        Song = song;
        SongAndScore = songAndScore;
        BackingTrack = backingTrack;
        Exercise = new XmlExerciseData(song, songAndScore.Score);
        ExerciseEvents = exercise;
        CrosstalkData = crosstalkData;
        LyricsFile = lyricsFile;
    }

    public Song Song { get; private set; }

    public ExerciseDataNew SongAndScore { get; private set; }

    public ReferenceCounted<BackingTrackSong> BackingTrack { get; private set; }

    public ExerciseScoreData Exercise { get; private set; }

    public ExerciseData ExerciseEvents { get; private set; }

    public ReferenceCounted<SpectrumFilePreloader> CrosstalkData { get; private set; }

    public LyricsFile LyricsFile { get; private set; }

    public void Dispose()
    {
        if (BackingTrack != null)
        {
            BackingTrack.Dispose();
            BackingTrack = null;
        }
        if (CrosstalkData != null)
        {
            CrosstalkData.Dispose();
            CrosstalkData = null;
        }
    }
}
