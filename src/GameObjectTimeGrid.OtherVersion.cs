/*
 * Keeps a set of clones of a hidden prototype as timing lines and places them at given X
 * positions.
 */
using System;
using UnityEngine;

public class GameObjectTimeGrid : MonoBehaviour
{
    public GameObject prototype;

    public GameObject[] pool;

    // Gets the number of timing lines displayed for visual guidance
    public Int32 PoolSize
    {
        get
        {
            if (pool != null)
            {
                return pool.Length;
            }
            return 0;
        }
    }

    void Start()
    {
        // The prototype is hidden so that only its clones are seen.
        this.prototype.SetActive(false);
    }

    // Sets the number of timing lines displayed
    public void SetPoolSize(Int32 size)
    {
        // Old clones are removed before the array is refilled with size fresh copies.
        ComponentExtensions.DestroyComponents(this.pool);
        ComponentExtensions.CloneGameObjects(ref this.pool, this.prototype, size, false, false);
    }

    // Positions the timing lines
    public void SetGameObjectXPositions(float[] xPositions, Vector3 localPosition, Vector3 localEulerAngles, Vector3 localScale)
    {
        // xPositions must not be longer than the pool; each line gets the shared transform values
        // first and then its own X.
        for (Int32 i = 0; i < xPositions.Length; i++)
        {
            var transform = this.pool[i].transform;
            transform.localPosition = localPosition;
            transform.localEulerAngles = localEulerAngles;
            transform.localScale = localScale;
            // Set after localPosition so the line's own X is not overwritten.
            UIRectTransformUtility.SetLocalPositionX(transform, xPositions[i]);
        }
    }
}
