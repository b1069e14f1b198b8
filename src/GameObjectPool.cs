/*
 * Reuses instances of a prototype from a last-in, first-out stack and instantiates a new one,
 * through the container when one was injected, only when the stack is empty; new and returned
 * objects are parented under the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class GameObjectPool : MonoBehaviour
{
	public GameObject prototype;
	private Stack<GameObject> pool = new Stack<GameObject>();
	private DiContainer diContainer;

	[Inject]
	public void Initialize(DiContainer diContainer)
	{
		this.diContainer = diContainer;
	}

	public GameObject GetFromPool()
	{
		if (pool.Count == 0)
		{
			GameObject newObj = diContainer != null ? diContainer.InstantiatePrefab(prototype) : Instantiate(prototype);
			newObj.transform.SetParent(transform);

			return newObj;
		}

		return pool.Pop();
	}

	public void ReturnToPool(GameObject obj)
	{
		obj.transform.SetParent(transform);

		pool.Push(obj);
	}
}
