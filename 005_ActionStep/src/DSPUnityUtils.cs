using UnityEngine;

/// <summary>
/// Scene helpers of the DSP views (pitch curves and the like).
/// </summary>
public static class DSPUnityUtils
{
    /// <summary>A clone of the prototype, placed under the parent with its local values kept.</summary>
    public static GameObject CloneAndAttachToParent(Transform parent, GameObject prototype)
    {
        GameObject clone = Object.Instantiate(prototype);
        clone.transform.SetParent(parent, false);
        return clone;
    }
}
