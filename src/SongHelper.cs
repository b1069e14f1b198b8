/// <summary>
/// Starts a song chosen in an interactive video lesson: the song is looked up by its id (the cached
/// one, else fetched) and played from the chosen part (time section).
/// </summary>
public class SongHelper
{
    public void StartPlaying(string songId, int partId)
    {
        SongDataManager.Instance.GetSongDataWithID(songId, song =>
        {
            if (song == null)
            {
                GenericErrorPopup.Show("Error loading song!");
                return;
            }
            SongLoader.PlaySong(song, timeSectionIds: new[] { partId });
        });
    }
}
