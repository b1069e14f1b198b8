/// <summary>
/// What the song screens suggest doing next with a song.
/// </summary>
public enum SongActionSuggestionType
{
    None,
    Play,
    Continue,
    Practice,
    Record,
    StopRecording,
    Skip,
    Troubleshoot,
}
