/*
 * Bundles a song and an exercise with counted references to an optional backing track and optional
 * crosstalk spectrum data. It takes its own reference to each at construction and releases them on
 * Dispose, or from the finalizer if Dispose was never called.
 */
using System;
using Privaren.Analysis;

public class DisposableContent : IDisposable
{
    public readonly Song Song;
    public readonly ExerciseDataNew Exercise;
    public readonly ReferenceCounted<BackingTrackSong> BackingTrack;
    public readonly ReferenceCounted<SpectrumFilePreloader> CrosstalkData;

    public DisposableContent(Song song, ExerciseDataNew exercise,
        ReferenceCounted<BackingTrackSong> backingTrack,
        ReferenceCounted<SpectrumFilePreloader> crosstalkData = null)
    {
        Song = song;
        Exercise = exercise;
        // The field holds the result of Reference() rather than the passed wrapper itself, and a
        // null argument leaves the field null, which Dispose checks for.
        if (backingTrack != null)
        {
            BackingTrack = backingTrack.Reference();
        }
        if (crosstalkData != null)
        {
            CrosstalkData = crosstalkData.Reference();
        }
    }

    public void Dispose()
    {
        if (BackingTrack != null) {
            BackingTrack.Dispose();
        }
        if (CrosstalkData != null) {
            CrosstalkData.Dispose();
        }
        GC.SuppressFinalize (this);
    }

    /// <summary>
    /// The finalizer runs only when Dispose was never called, because Dispose suppresses
    /// finalization.
    /// </summary>
    ~DisposableContent()
    {
        Dispose();
    }
}
