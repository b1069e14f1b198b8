using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends a settings or profile menu analytics event carrying the given action string under one
/// property key.
/// </summary>
public static class SettingsController
{
	public static void QuickAnalyticsSettings(string settingsAction)
	{
		Analytics.TrackMenuEvent("Settings Accessed", new Dictionary<string, object>() { { "Settings Accessed Action", settingsAction } }, true, false);
	}

	public static void QuickAnalyticsProfile(string settingsAction)
	{
		Analytics.TrackMenuEvent("Profile Accessed", new Dictionary<string, object>() { { "Profile Accessed Action", settingsAction } }, true, true);
	}
}
