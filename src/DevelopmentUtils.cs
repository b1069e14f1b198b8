using UnityEngine;

/// <summary>
/// Pools of clones of a prototype object (e.g. the lines of a time grid).
/// </summary>
public static class DevelopmentUtils
{
    /// <summary>Destroys every object of the pool; a null pool is left alone.</summary>
    public static void DestroyGameObjects(GameObject[] objects)
    {
        if (objects == null)
        {
            return;
        }
        foreach (var gameObject in objects)
        {
            if (gameObject != null)
            {
                Object.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Fills the pool with count active clones of the prototype, made under the prototype's parent.
    /// </summary>
    public static void CloneGameObjects(ref GameObject[] objects, GameObject prototype, int count)
    {
        objects = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            var clone = Object.Instantiate(prototype, prototype.transform.parent);
            clone.SetActive(true);
            objects[i] = clone;
        }
    }
}
