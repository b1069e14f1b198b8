using UnityEngine;

/// <summary>
/// Small helpers of the game's behaviours.
/// </summary>
public static class Util
{
    /// <summary>
    /// Fills the array with count inactive copies of the prototype, made under the prototype's
    /// parent, for use as a pool.
    /// </summary>
    public static void InitializeArray(ref GameObject[] array, GameObject prototype, int count)
    {
        array = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            var copy = Object.Instantiate(prototype, prototype.transform.parent);
            copy.SetActive(false);
            array[i] = copy;
        }
    }
}
