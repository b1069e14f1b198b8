/*
 * Hands out instances of a prototype, reusing returned ones last-in first-out and cloning a new
 * one only when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : MonoBehaviour
{
    public GameObject prototype;

    Stack<GameObject> pool = new Stack<GameObject>();

    public GameObject GetFromPool()
    {
        if (this.pool.Count == 0)
        {
            var instance = Instantiate(prototype);
            instance.transform.SetParent(base.transform);
            return instance;
        }
        return this.pool.Pop();
    }

    public void ReturnToPool(GameObject pooledObject)
    {
        // Returned objects are not deactivated here; they are only re-parented and stored.
        pooledObject.transform.SetParent(base.transform);
        this.pool.Push(pooledObject);
    }
}
