/*
 * Extension overloads that copy a prefab and place it under a parent with unit local scale and
 * zero local position, for a parent given as a Transform, GameObject or Component. Every
 * GameObject and Component overload resolves to a Transform version, and overloads without
 * activate pass false. The overloads taking a DiContainer, and InstantiatePrefab, inject the copy
 * through Zenject before placing it.
 */
using UnityEngine;
using Zenject;

public static class InstantiateExtensions
{
	public static GameObject InstantiateAndPrepare(this Transform parent, GameObject prefab, bool activate)
	{
		// The copy is created at the scene root and then moved under parent by PrepareInstance.
		GameObject instance = Object.Instantiate<GameObject>(prefab);
		PrepareInstance(instance, parent, activate);
		return instance;
	}

	public static T InstantiateAndPrepare<T>(this Transform parent, T prefab, bool activate) where T : Component
	{
		T instance = Object.Instantiate<T>(prefab);
		PrepareInstance(instance.gameObject, parent, activate);
		return instance;
	}

	public static void PrepareInstance(GameObject instance, Transform parent, bool activate)
	{
		// SetParent keeps the world position, so the next two lines reset local scale and position
		// to sit the copy at the parent's origin; local rotation is not reset.
		instance.transform.SetParent(parent);
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;
		// activate can only switch the copy on; false leaves the active state the prefab had, so
		// an inactive prefab yields inactive copies.
		if(activate)
			instance.SetActive(true);
	}

	public static GameObject InstantiateAndPrepare(this GameObject parent, GameObject prefab, bool activate)
	{
		// The GameObject and Component overloads only hand over a Transform, so any change to
		// placement belongs in the Transform versions.
		return InstantiateAndPrepare(parent.transform, prefab, activate);
	}

	public static T InstantiateAndPrepare<T>(this GameObject parent, T prefab, bool activate) where T : Component
	{
		return InstantiateAndPrepare<T>(parent.transform, prefab, activate);
	}

	public static GameObject InstantiateAndPrepare(this Component parent, GameObject prefab, bool activate)
	{
		return InstantiateAndPrepare(parent.gameObject, prefab, activate);
	}

	public static T InstantiateAndPrepare<T>(this Component parent, T prefab, bool activate) where T : Component
	{
		return InstantiateAndPrepare<T>(parent.gameObject, prefab, activate);
	}

	public static GameObject InstantiateAndPrepare(this Transform parent, GameObject prefab)
	{
		return InstantiateAndPrepare(parent, prefab, false);
	}

	public static T InstantiateAndPrepare<T>(this Transform parent, T prefab) where T : Component
	{
		return InstantiateAndPrepare<T>(parent, prefab, false);
	}

	public static GameObject InstantiateAndPrepare(this GameObject parent, GameObject prefab)
	{
		return InstantiateAndPrepare(parent, prefab, false);
	}

	public static T InstantiateAndPrepare<T>(this GameObject parent, T prefab) where T : Component
	{
		return InstantiateAndPrepare<T>(parent, prefab, false);
	}

	public static GameObject InstantiateAndPrepare(this Component parent, GameObject prefab)
	{
		return InstantiateAndPrepare(parent, prefab, false);
	}

	public static T InstantiateAndPrepare<T>(this Component parent, T prefab) where T : Component
	{
		return InstantiateAndPrepare<T>(parent, prefab, false);
	}

	// Callers that pass a container get the instance injected before it is prepared (and so
	// before an activated instance runs Awake and OnEnable); a null container skips injection.
	public static T InstantiateAndPrepare<T>(this Transform parent, T prefab, bool activate, DiContainer container) where T : Component
	{
		T instance = Object.Instantiate<T>(prefab);
		if (container != null)
			container.InjectGameObject(instance.gameObject);
		PrepareInstance(instance.gameObject, parent, activate);
		return instance;
	}

	public static T InstantiateAndPrepare<T>(this GameObject parent, T prefab, bool activate, DiContainer container) where T : Component
	{
		return InstantiateAndPrepare<T>(parent.transform, prefab, activate, container);
	}

	public static T InstantiateAndPrepare<T>(this Component parent, T prefab, bool activate, DiContainer container) where T : Component
	{
		return InstantiateAndPrepare<T>(parent.transform, prefab, activate, container);
	}

	public static GameObject InstantiatePrefab(this Transform parent, GameObject prefab, bool activate = false, DiContainer container = null)
	{
		// Same flow as the container overload of InstantiateAndPrepare but for a plain GameObject
		// prefab, with activate and container optional.
		GameObject instance = Object.Instantiate<GameObject>(prefab);
		if (container != null)
			container.InjectGameObject(instance);
		PrepareInstance(instance, parent, activate);
		return instance;
	}

	public static GameObject InstantiatePrefab(this Component parent, GameObject prefab, bool activate = false, DiContainer container = null)
	{
		return InstantiatePrefab(parent.transform, prefab, activate, container);
	}

	public static GameObject InstantiatePrefab(this GameObject parent, GameObject prefab, bool activate = false, DiContainer container = null)
	{
		return InstantiatePrefab(parent.transform, prefab, activate, container);
	}

	/// <summary>
	/// For UI: parents the copy (keeping its world position only if asked) and resets its scale;
	/// no injection, no activation.
	/// </summary>
	public static T InstantiateUGUI<T>(this Transform parent, T prefab, bool worldPositionStays = false) where T : Component
	{
		T instance = Object.Instantiate<T>(prefab);
		// With worldPositionStays false, the prefab's own local position and rotation are kept
		// relative to parent, unlike PrepareInstance, which zeroes the position.
		instance.transform.SetParent(parent, worldPositionStays);
		instance.transform.localScale = Vector3.one;
		return instance;
	}
}
