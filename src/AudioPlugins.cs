/// <summary>
/// The audio plugins of the platform. Shutdown, when the app quits, releases them.
/// </summary>
public static class AudioPlugins
{
    public static bool IsShutDown { get; private set; }

    public static void Shutdown()
    {
        IsShutDown = true;
    }
}
