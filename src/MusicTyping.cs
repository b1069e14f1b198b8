/// <summary>
/// What an automatic transcription of a backing track looks for.
/// </summary>
public static class MusicTyping
{
    /// <summary>Undefined: no transcription; Chords: the chords; Melody: the melody line.</summary>
    public enum ChordContours
    {
        Undefined,
        Chords,
        Melody
    }
}
