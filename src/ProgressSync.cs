/// <summary>
/// Keeps the player's progress in step with the server; started once the start sequence has made the gameplay and scoring objects.
/// Initialize may be called more than once; the kept files call nothing else yet.
/// </summary>
public static class ProgressSync
{
    public static bool Initialized { get; private set; }

    public static void Initialize()
    {
        Initialized = true;
    }
}
