/// <summary>
/// The pages of song collections: the songs screen's home page, the player's own songs, and the
/// workouts page.
/// </summary>
public enum SongPageType
{
    Home,
    MySongs,
    Workouts,
}
