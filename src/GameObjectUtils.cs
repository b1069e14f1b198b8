/*
 * Static helpers for creating, copying, activating, destroying and querying batches of GameObjects
 * by index.
 */
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUtils
{
	public static GameObject CreateGameObjectWithComponent<T>(Transform parent = null) where T : MonoBehaviour
	{
		System.Type typeFromHandle = typeof(T);
		// The object is named after T's full type name, has T attached, and stays at the scene
		// root when parent is null.
		return new GameObject(typeFromHandle.ToString(), typeFromHandle)
		{
			transform = 
			{
				parent = parent
			}
		};
	}

	public static void SetActiveAll(IList<GameObject> gameObjects, bool active)
	{
		int count = gameObjects.Count;
		for (int i = 0; i != count; i++)
		{
			gameObjects[i].SetActive(active);
		}
	}

	public static void CreateCopies(ref GameObject[] gameObjects, GameObject template, int count, bool copiesActive = false, bool templateActive = false)
	{
		// The caller's array is replaced, not appended to. Copies are placed under the template's
		// parent, and the template's own active state is set after all copies exist.
		gameObjects = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			gameObjects[i] = ObjectFactory.Instantiate(template.transform.parent, template, false);
			gameObjects[i].SetActive(copiesActive);
		}
		template.SetActive(templateActive);
	}

	public static void DestroyAll(IList<GameObject> gameObjects)
	{
		if (gameObjects == null)
		{
			return;
		}
		int count = gameObjects.Count;
		for (int i = 0; i < count; i++)
		{
			// Object.Destroy takes effect at the end of the frame, and the slot is cleared so the
			// list holds no reference to the object.
			Object.Destroy(gameObjects[i]);
			gameObjects[i] = null;
		}
	}

	public static T[] GetComponentFromEach<T>(IList<GameObject> gameObjects) where T : Component
	{
		if (gameObjects == null)
		{
			return null;
		}
		int count = gameObjects.Count;
		T[] components = new T[count];
		for (int i = 0; i < count; i++)
		{
			// An entry without a T component gives null in its slot. A null list returns null
			// rather than an empty array.
			components[i] = gameObjects[i].GetComponent<T>();
		}
		return components;
	}
}
