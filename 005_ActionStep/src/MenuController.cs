/// <summary>
/// What the menus do with a song: play it (one part of it, or the whole song; in practice mode or not)
/// and mark it a favourite or not.
/// </summary>
public static class MenuController
{
    public static void GoToSong(SongData song, int? part, bool inPracticeMode = false)
    {
        int[] parts = part.HasValue ? new[] { part.Value } : null;
        SongLoader.PlaySong(song.Song, inPracticeMode, false, false, parts);
    }

    public static void ToggleFavorite(SongData song)
    {
        song.Song.ToggleFavorite();
    }
}
