using System.Collections.Generic;

/// <summary>
/// Where the player's preferences are kept beyond this device: SaveProfilePrefs stores the whole set.
/// </summary>
public interface IProfileManager
{
	void SaveProfilePrefs(Dictionary<string, object> preferences);
}
