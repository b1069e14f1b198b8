/// <summary>
/// The set-up of game controllers and input devices. Shutdown, when the app quits, releases it.
/// </summary>
public static class ControllerSetup
{
    public static bool IsShutDown { get; private set; }

    public static void Shutdown()
    {
        IsShutDown = true;
    }
}
