/// <summary>
/// How the lyrics of a song are shown while it plays: not at all, or as karaoke lines that follow
/// the song. The lyrics mode switch toggles between the two.
/// </summary>
public enum LyricsMode
{
    Off,
    Karaoke
}
