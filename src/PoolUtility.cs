using UnityEngine;

/// <summary>
/// Pools of copies of one prototype object kept in an array (e.g. the bars of a bar chart): grown
/// with clones placed beside the prototype, switched off as a whole, laid out along an axis.
/// </summary>
public static class PoolUtility
{
    /// <summary>
    /// Makes the pool hold at least count objects, cloning the prototype (under the prototype's
    /// parent) for the missing ones; with activate, the first count are switched on; with shrink,
    /// the objects past count are destroyed and the array cut to count.
    /// </summary>
    public static void AdjustPoolCount(ref GameObject[] pool, GameObject prototype, int count, bool activate, bool shrink)
    {
        if (pool == null)
        {
            pool = new GameObject[0];
        }
        if (pool.Length < count)
        {
            var grown = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                grown[i] = i < pool.Length ? pool[i] : Object.Instantiate(prototype, prototype.transform.parent, false);
            }
            pool = grown;
        }
        else if (shrink && pool.Length > count)
        {
            var cut = new GameObject[count];
            for (int i = 0; i < pool.Length; i++)
            {
                if (i < count)
                {
                    cut[i] = pool[i];
                }
                else if (pool[i] != null)
                {
                    Object.Destroy(pool[i]);
                }
            }
            pool = cut;
        }
        if (activate)
        {
            for (int i = 0; i < count; i++)
            {
                pool[i].SetActive(true);
            }
        }
    }

    /// <summary>Switches every object of the pool off (a pool not made yet has none).</summary>
    public static void DeactivatePool(GameObject[] pool)
    {
        if (pool == null)
        {
            return;
        }
        foreach (GameObject item in pool)
        {
            if (item != null)
            {
                item.SetActive(false);
            }
        }
    }

    /// <summary>Places the objects one spacing apart, the first at firstPosition (local positions).</summary>
    public static void ArrangeBarsAlongHorizontalAxis(GameObject[] pool, Vector3 spacing, Vector3 firstPosition)
    {
        if (pool == null)
        {
            return;
        }
        for (int i = 0; i < pool.Length; i++)
        {
            if (pool[i] != null)
            {
                pool[i].transform.localPosition = firstPosition + spacing * i;
            }
        }
    }
}
