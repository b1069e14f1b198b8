using UnityEngine;

/// <summary>
/// Makes game objects from templates: a copy of the template placed under the given parent.
/// </summary>
public static class ObjectFactory
{
	/// <summary>
	/// With worldPositionStays the copy keeps the template's world position, else its local
	/// position is taken relative to the new parent.
	/// </summary>
	public static GameObject Instantiate(Transform parent, GameObject template, bool worldPositionStays)
	{
		return Object.Instantiate(template, parent, worldPositionStays);
	}
}
