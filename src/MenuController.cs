/// <summary>
/// What the menus do with a song: play it (one part of it, or the whole song; in practice mode or not),
/// mark it a favourite or not, and remember the task it is played from.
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

    /// <summary>
    /// Remembers the task a song is played from (it becomes the current task), so that leaving the
    /// song goes back to it.
    /// </summary>
    public static void OnTaskGoBack(Task task)
    {
        MissionManager.CurrentTask = task;
    }
}
