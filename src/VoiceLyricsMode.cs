/// <summary>
/// Where the voice gameplay shows the lyrics: on the karaoke page, or aligned under the note blocks.
/// </summary>
public enum VoiceLyricsMode
{
    Karaoke,
    Aligned
}
