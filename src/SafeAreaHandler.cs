using UnityEngine;

/// <summary>
/// Applies the SafeArea on Awake. Not meant to be used directly.
/// </summary>
[ExecuteInEditMode]
public abstract class SafeAreaHandler : MonoBehaviour
{
    /// <summary>
    /// ExecuteInEditMode makes this Awake run in the editor as well.
    /// </summary>
    virtual protected void Awake()
    {
        SetSafeArea(GetSafeArea());
    }

    abstract protected void SetSafeArea(Rect area);

    /// <summary>
    /// Returns the whole normalized screen, so the anchoring offsets come out as zero.
    /// </summary>
    Rect GetSafeArea()
    {
        float xMin = 0f;
        float yMin = 0f;
        float width = 1f;
        float height = 1f;

        return new Rect(xMin, yMin, width, height);
    }
}
