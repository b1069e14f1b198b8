/// <summary>
/// Sends the player's scores to the server; started once the start sequence has made the gameplay and scoring objects.
/// Initialize may be called more than once; the kept files call nothing else yet.
/// </summary>
public static class ScoreSender
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        Initialized = true;
    }
}
