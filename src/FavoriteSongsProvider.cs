/*
 * Keeps a song list in step with the static FavoriteSongs.FavoriteToggled event, subscribing in
 * the constructor and unsubscribing in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class FavoriteSongsProvider : HomeContentProvider, IDisposable
{
    public ReactiveCollection<Song> Songs { get; private set; }

    public FavoriteSongsProvider(IEnumerable<Song> songs)
    {
        Songs = new ReactiveCollection<Song>(songs);

        FavoriteSongs.FavoriteToggled += OnFavoriteToggled;
    }

    public void Dispose()
    {
        FavoriteSongs.FavoriteToggled -= OnFavoriteToggled;
    }

    private void OnFavoriteToggled(Song songDetails)
    {
        // A new favorite is added only if its SongId isn't listed yet, and any other toggle
        // removes the listed song.
        var foundSong = Songs.FirstOrDefault(song => song.SongId == songDetails.SongId);
        if (songDetails.IsFavoriteSong && foundSong == null)
        {
            Songs.Add(songDetails);
        }
        else if (foundSong != null)
        {
            Songs.Remove(foundSong);
        }
    }
}
