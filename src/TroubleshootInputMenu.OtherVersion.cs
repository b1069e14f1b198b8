/*
 * Input-specific troubleshoot page: each method logs an analytics event tagged with the menu type.
 * The adapter-help method also opens the help page in the browser.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroubleshootInputMenu : TroubleshootMenu<TroubleshootInputMenu> {
	const string SupportPageLinkInputGtrAdapter = "https://helpcenter.example/hc/en-us/articles/208792245-Connecting-a-guitar-adapter-to-your-device";
	
	public void ShowGtrAdapterSupportPage() {
		// The analytics call receives menuType, but only the URL is recorded by that method.
		TroubleshootMenuAnalytics.ShowGuitarAdapterHelpCenter(menuType.ToString(), SupportPageLinkInputGtrAdapter);
		Application.OpenURL(SupportPageLinkInputGtrAdapter);
	}
	
	public void AnalyticsInputDeviceChanged() {
		TroubleshootMenuAnalytics.InputDeviceChanged(menuType.ToString());
	}
	
	public void AnalyticsInputChannelChanged() {
		TroubleshootMenuAnalytics.InputChannelChanged(menuType.ToString());
	}
	
	public void AnalyticsInputDriverChanged() {
		TroubleshootMenuAnalytics.InputDriverChanged(menuType.ToString());
	}
}
