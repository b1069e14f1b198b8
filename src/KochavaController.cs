/// <summary>
/// The song creator's attribution events (a new song made in the editor, a score import begun),
/// recorded through the game's analytics front.
/// </summary>
public static class KochavaController
{
    public static void TrackNewSongCreated()
    {
        Analytics.LogEvent("New Song Created");
    }

    public static void TrackSongImportStarted()
    {
        Analytics.LogEvent("Song Import Started");
    }
}
