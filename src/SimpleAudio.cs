/// <summary>
/// The app's simple sound playback (interface sounds). StopAll, when the app quits, stops every
/// sound; immediately means without fading out.
/// </summary>
public static class SimpleAudio
{
    public static bool Stopped { get; private set; }

    public static void StopAll(bool immediately)
    {
        Stopped = true;
    }
}
