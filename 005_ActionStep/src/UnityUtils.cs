using UnityEngine;

/// <summary>
/// Pools of GameObjects cloned from a prototype, and switching a whole pool on or off.
/// </summary>
public static class UnityUtils
{
    /// <summary>
    /// Fills the pool with clones of the prototype; each clone joins the prototype's parent when
    /// asked and starts active or not.
    /// </summary>
    public static void CreateObjectPool(ref GameObject[] pool, GameObject prototype, int size, bool attachToPrototypeParent, bool active)
    {
        pool = new GameObject[size];
        for (int i = 0; i < size; i++)
        {
            GameObject clone = Object.Instantiate(prototype);
            if (attachToPrototypeParent)
            {
                clone.transform.SetParent(prototype.transform.parent, false);
            }
            clone.SetActive(active);
            pool[i] = clone;
        }
    }

    public static void SetActive(GameObject[] pool, bool active)
    {
        if (pool == null)
        {
            return;
        }
        foreach (GameObject pooled in pool)
        {
            if (pooled != null)
            {
                pooled.SetActive(active);
            }
        }
    }
}
