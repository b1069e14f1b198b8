/*
 * Reuses components of type T: GetFromPool pops a stored instance, or instantiates the prototype
 * under storageRoot when the stack is empty, and ReturnToPool reparents an instance to storageRoot
 * and pushes it back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPoolGeneric<T> where T : MonoBehaviour
{
	public GameObject prototype;

	public Transform storageRoot;

	Stack<T> pool = new Stack<T>();

	public T GetFromPool()
	{
		if (pool.Count == 0)
		{
			var instance = UnityEngine.Object.Instantiate<GameObject>(prototype);
			instance.transform.parent = storageRoot;

			return instance.GetComponent<T>();
		}

		return pool.Pop();
	}

	public void ReturnToPool(T instance)
	{
		instance.gameObject.transform.parent = storageRoot;
		pool.Push(instance);
	}

	public void ForEachInPool(Action<T> action)
	{
		foreach (var i in pool)
		{
			action(i);
		}
	}

	/// <summary>
	/// Only the stored references are dropped; the pooled GameObjects themselves are not destroyed
	/// here.
	/// </summary>
	public void ClearPool()
	{
		pool.Clear();
	}
}
