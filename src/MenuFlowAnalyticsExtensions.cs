/*
 * Logs two menu analytics events, each under the "Menu" category with the given action as its only
 * parameter. They differ only in their names and the last flag.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MenuFlowAnalyticsExtensions
{
	public static void SettingsAccessed(string action)
	{
		Analytics.LogEvent("Settings Accessed", "Menu", string.Empty, new Dictionary<string, string>() { { "Settings Accessed Action", action } }, true, false);
	}

	public static void ProfileAccessed(string action)
	{
		Analytics.LogEvent("Profile Accessed", "Menu", string.Empty, new Dictionary<string, string>() { { "Profile Accessed Action", action } }, true, true);
	}
}
