/// <summary>Screen-size questions of the layout code.</summary>
public static class ScreenUtil
{
    /// <summary>A phone-sized screen: any screen that is not a tablet's.</summary>
    public static bool IsSmallScreen()
    {
        return !PlatformDefines.Tablet;
    }
}
