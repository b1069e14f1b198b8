public static partial class TranscriptionService
{
    /// <summary>
    /// What a transcription of a backing track writes: its chords, a melody built on them, the melody,
    /// the bass line (as played, or moved into a range); Undefined where a level offers none.
    /// (Moved here from TranscriptionService.cs, whose pipeline is out of the build.)
    /// </summary>
    public enum TranscriptionMode
    {
        Chords,
        ChordBasedMelody,
        Melody,
        Bass,
        TransposedBass,
        Undefined,
    }
}
