/// <summary>
/// The song the player last started from a song's overview (SongOverview sets it before playing):
/// the song of the predefined song task now running. Nothing in the tree reads it yet.
/// </summary>
public static class PredefinedSongTask
{
    public static SongData CurrentSong { get; set; }
}
