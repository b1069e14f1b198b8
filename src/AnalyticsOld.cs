using System.Collections.Generic;

/// <summary>
/// The older set of named analytics events, sent through Analytics.
/// </summary>
public static class AnalyticsOld
{
    /// <summary>A settings page was opened; entryPoint names which one ("Game", …).</summary>
    public static void SettingsOpened(string entryPoint)
    {
        Analytics.TrackEvent("Settings Opened", new Dictionary<string, object> { { "Entry Point", entryPoint } });
    }
}
