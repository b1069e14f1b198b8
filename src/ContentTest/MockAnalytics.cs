/*
 * Implements IShopAnalytics with empty methods, so settings, profile, send-button and shop events
 * are accepted and discarded.
 */
using System.Collections.Generic;

namespace ContentTest
{
	public class MockAnalytics : IShopAnalytics
	{
		public void SettingsOpened(string entryPoint) {}
		public void ProfileOpened(string entryPoint) {}
		public void SendButtonClicked(string currentSectionInfo) {}
		public void ShopEntered(Dictionary<string, object> extraParameters) {}
	}
}
