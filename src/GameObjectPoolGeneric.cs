using System.Collections.Generic;
using UnityEngine;
using Zenject;

/// <summary>
/// A pool of generic objects that can contain things that do not have the 
/// Zenject MemoryPool type. 
/// </summary>
/// <typeparam name="T">Object type with MonoBehaviour</typeparam>
public class GameObjectPoolGeneric<T> where T : MonoBehaviour
{
	public GameObject prototype;
	public Transform storageRoot;

	private DiContainer diContainer;
	private Stack<T> pool = new Stack<T>();

	public GameObjectPoolGeneric(DiContainer container)
	{
		diContainer = container;
	}

	public T GetFromPool()
	{
		if (pool.Count == 0)
		{
			// With a container, new instances get injection; without one they are plainly
			// instantiated.
			var item = diContainer != null ?
				diContainer.InstantiatePrefab(prototype) :
				Object.Instantiate<GameObject>(prototype);
			// New items are neither activated nor deactivated here; callers set active state.
			item.transform.parent = storageRoot;
			return item.GetComponent<T>();
		}

		// LIFO: the most recently returned item is reused first.
		return pool.Pop();
	}

	public void ReturnToPool(T item)
	{
		item.gameObject.transform.parent = storageRoot;
		pool.Push(item);
	}

	public void ForEachInPool(System.Action<T> action)
	{
		foreach (var item in pool)
		{
			action.Invoke (item);
		}
	}

	public void ClearPool()
	{
		// This only forgets items without destroying them, so callers destroy them first. Items
		// handed out are never tracked.
		pool.Clear();
	}
}
