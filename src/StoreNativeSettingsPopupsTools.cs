/*
 * Sets a Selectable's navigation mode by copying its Navigation struct, editing it and assigning
 * it back.
 */
using UnityEngine.UI;

public static class StoreNativeSettingsPopupsTools
{
	public static void SetNavigationMode(this Selectable component, Navigation.Mode mode) {
		var navigation = component.navigation;
		navigation.mode = mode;
		component.navigation = navigation;
	}
}
