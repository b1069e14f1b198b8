using UnityEngine;

/// <summary>
/// Singleton that holds sprites for menu UI.
/// </summary>

public class MenuSpriteMap : SingletonBehaviour<MenuSpriteMap>
{
	public Sprite TaskUnlockedBadge;
	public Sprite TaskSilverBadge;
	public Sprite TaskGoldBadge;
	public Sprite TaskDoneBadge;

	void Awake()
	{
		// Paired with the unregister in OnDestroy, tying the singleton to this object's lifetime.
		RegisterSingleton();
	}

	void OnDestroy()
	{
		UnregisterSingleton();
	}
}
