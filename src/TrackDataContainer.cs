/*
 * Bundles what one track needs: song info, scored song data, exercise data, optional lyrics, and
 * two reference-counted resources (the backing track audio and the crosstalk spectrum data). The
 * constructor calls Reference on each resource it receives and keeps the result. Dispose releases
 * only those kept references.
 */
using System;
using SongWithScore = ExerciseDataNew;
using BackingTrackAudio = BackingTrackSong;

public class TrackDataContainer : IDisposable
{
    public readonly SongInfo Song;
    public readonly SongWithScore SongAndScore;
    public readonly LyricsFile LyricsFile;
    public readonly ReferenceCounted<BackingTrackAudio> BackingTrack;
    public readonly ReferenceCounted<Privaren.Analysis.SpectrumFilePreloader> CrosstalkData;
    public readonly ExerciseData ExerciseData;

    public TrackDataContainer(SongInfo song, SongWithScore songAndScore, ReferenceCounted<BackingTrackAudio> backingTrack, ExerciseData exerciseData, ReferenceCounted<Privaren.Analysis.SpectrumFilePreloader> crosstalkData = null, LyricsFile lyricsFile = null)
    {
        Song = song;
        SongAndScore = songAndScore;
        ExerciseData = exerciseData;
        LyricsFile = lyricsFile;
        if (backingTrack != null)
        {
            // The container disposes this obtained reference, not the one the caller passed in.
            BackingTrack = backingTrack.Reference();
        }
        if (crosstalkData != null)
        {
            CrosstalkData = crosstalkData.Reference();
        }
    }

    public void Dispose()
    {
        if (BackingTrack != null)
        {
            BackingTrack.Dispose();
        }
        if (CrosstalkData != null)
        {
            CrosstalkData.Dispose();
        }
        // After an explicit Dispose, this stops the finalizer from releasing the references a
        // second time.
        GC.SuppressFinalize(this);
    }

    ~TrackDataContainer()
    {
        // Releases the references if the container is collected without Dispose being called.
        Dispose();
    }
}
