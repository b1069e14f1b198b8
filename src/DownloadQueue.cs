/// <summary>
/// The queue of downloads (songs, media). Shutdown, when the start object goes, stops taking new ones.
/// </summary>
public static class DownloadQueue
{
    public static bool IsShutDown { get; private set; }

    public static void Shutdown()
    {
        IsShutDown = true;
    }
}
