/// <summary>
/// Lists the places a song selection can start from, each with a fixed integer value.
/// </summary>
public enum SongSelectionSource
{
    Collection = 0,
    SongDetails = 1,
    SongEnd = 2,
    SongContextMenu = 3,
    SongList = 4,
    UserList = 5,
    Leaderboard = 6,
    DeepLink = 7,
    InternalNotification = 8,
    SongContextualMenu = 9,
    GuidedLesson = 10
}
