/// <summary>
/// Which transcription choices the YouTube transcription page offers, as the remote variable
/// "Retention.YouTube Transcription Choices Mode" gives it (0, the variable's default, is Default):
/// all four, or those of the player's level with the others hidden or shown inactive.
/// </summary>
public enum YouTubeTranscriptionChoicesMode
{
    Default,
    LevelDependentWithHideInActive,
    LevelDependentWithShowInActive
}
