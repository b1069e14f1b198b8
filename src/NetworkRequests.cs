/// <summary>
/// The app's web requests. Shutdown, when the start object goes, stops further requests.
/// </summary>
public static class NetworkRequests
{
    public static bool IsShutDown { get; private set; }

    public static void Shutdown()
    {
        IsShutDown = true;
    }
}
