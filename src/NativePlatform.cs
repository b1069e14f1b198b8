/// <summary>
/// Returns the Mac or Windows INativePlatform implementation for the standalone build, or null on
/// any other platform.
/// </summary>
public static class NativePlatform
{
    public static INativePlatform GetPlatformImpl()
    {
        INativePlatform instance = null;
        if (PlatformDefines.StandaloneOSX)
        {
            instance = new MacNativePlatformImpl();
        }
        else if (PlatformDefines.StandaloneWin)
        {
            instance = new WindowsNativePlatformImpl();
        }

        return instance;
    }
}
