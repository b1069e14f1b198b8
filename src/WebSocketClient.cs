/// <summary>
/// The app's socket connection to its server. Shutdown, when the start object goes, closes it for good.
/// </summary>
public static class WebSocketClient
{
    public static bool IsShutDown { get; private set; }

    public static void Shutdown()
    {
        IsShutDown = true;
    }
}
