using Zenject;

/// HiddenDevToggler for 2D builds
public class DevMenuToggler2D : HiddenDevToggler {
	protected override void ToggleHiddenDevFeature() {
		ToggleDevMenu();
	}
	public static void ToggleDevMenu()
	{
		// Flips development mode. Turning it on shows the dev menu; turning it off hides it.
		OQDIbYB.DevelopmentMode = !OQDIbYB.DevelopmentMode;
		
		//handle device debugging
		if (OQDIbYB.DevelopmentMode) {
			JIYFZDe.IBGaQeA("Dev Mode Enabled", null, true, true);
			SimpleMenuPage<DevMenu>.Show();
		} else {
            SimpleMenuPage<DevMenu>.Hide();
		}
	}
}
