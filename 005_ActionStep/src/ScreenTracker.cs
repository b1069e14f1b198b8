/// <summary>
/// Logs that the user reached a screen, handed on to AnalyticsService.
/// </summary>
public static class ScreenTracker
{
    public static void LogScreenEvent(string screenName)
    {
        AnalyticsService.LogScreen(screenName, null);
    }
}
