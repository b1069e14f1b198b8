using System;

/// <summary>
/// Tells the listeners (the home page's favourites row) that a song was put in or taken out of
/// the player's favourites; the song's IsFavoriteSong already holds the new state.
/// </summary>
public static class FavoriteSongs
{
    public static event Action<Song> FavoriteToggled;

    public static void NotifyToggled(Song song)
    {
        if (FavoriteToggled != null)
        {
            FavoriteToggled(song);
        }
    }
}
