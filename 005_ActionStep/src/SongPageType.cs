/// <summary>
/// The two pages of the songs screen: the home page and the player's own songs.
/// </summary>
public enum SongPageType
{
    Home,
    MySongs,
}
