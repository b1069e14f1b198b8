/// <summary>
/// How a daily lesson stage lists its content: as a carousel or as a playlist.
/// </summary>
public enum DailyLessonStageDisplayMode
{
    Carousel,
    Playlist,
}
