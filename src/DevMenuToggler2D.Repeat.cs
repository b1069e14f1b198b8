using UnityEngine;

/// <summary>
/// Toggles the development menu by a key combination
/// </summary>
public class DevMenuToggler2D : HiddenDevToggler
{
	protected override void ToggleHiddenDevFeature()
	{
		ToggleDevMenu();
	}

	public static void ToggleDevMenu()
	{
		// Each call flips development mode. The menu is shown when it turns on and hidden when it
		// turns off, and the analytics event is sent only on enabling.
		CheatMode.DevelopmentMode = !CheatMode.DevelopmentMode;
		if( CheatMode.DevelopmentMode )
		{
			GACWrapper.SendEvent("Dev Mode Enabled", "Game");
			DevMenu.Show();
		}
		else
		{
			DevMenu.Hide();
		}
	}
}
