using UnityEngine;

/// <summary>
/// Components that must be on an object: the one already there, or a new one added.
/// </summary>
public static class GameObjectComponentExtensions
{
	public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component
	{
		var component = gameObject.GetComponent<T>();
		if (component == null)
			component = gameObject.AddComponent<T>();
		return component;
	}
}
