/*
 * Flips development mode when the hidden toggle fires. Enabling shows the dev menu and tracks an
 * analytics event; disabling hides the menu.
 */
using Zenject;

/// HiddenDevToggler for 2D builds
public class DevMenuToggler2D : HiddenDevToggler {
	protected override void ToggleHiddenDevFeature() {
		ToggleDevMenu();
	}
	public static void ToggleDevMenu()
	{
		PrivarenSettings.DevelopmentMode = !PrivarenSettings.DevelopmentMode;
		
		//handle device debugging
		if (PrivarenSettings.DevelopmentMode) {
			Analytics.TrackEvent("Dev Mode Enabled", null, true, true);
			SimpleMenuPage<DevMenu>.Show();
		} else {
            SimpleMenuPage<DevMenu>.Hide();
		}
	}
}
