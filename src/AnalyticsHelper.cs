/// <summary>
/// Small analytics calls of the menu pages, handed on to AnalyticsService.
/// </summary>
public static partial class AnalyticsHelper
{
    /// <summary>Logs that a menu screen was opened, under its screen name.</summary>
    public static void MenuScreenViewed(string screenName)
    {
        AnalyticsService.LogScreen(screenName, null);
    }
}
