/*
 * On standalone builds, Awake sets the lower-left offset to the negated upper-right offset, so
 * both corners get the same inset from their anchors.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class StandalonePositionOffset : MonoBehaviour
{
    public Vector2 OffsetMin
    {
        get { return ((RectTransform)transform).offsetMin; }
        set { ((RectTransform)transform).offsetMin = value; }
    }

    public Vector2 StandaloneOffsetMin { get { return -((RectTransform)transform).offsetMax; } }

    void Awake()
    {
        if (PlatformDefines.Standalone)
        {
            OffsetMin = StandaloneOffsetMin;
        }
    }
}
