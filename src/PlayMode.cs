/// <summary>
/// How a task is started from a mission page: as usual, straight into the main gameplay, or without its
/// intro (when the next task is played on).
/// </summary>
public enum PlayMode
{
    Normal,
    MainGameplay,
    SkipIntro,
}
