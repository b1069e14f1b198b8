/*
 * On standalone builds, Awake sets the bottom-left offset to the negated top-right offset, making
 * the insets symmetric: offsetMax (-20,-10) gives offsetMin (20,10).
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class StandalonePositionOffset : MonoBehaviour
{
    public Vector2 OffsetMin 
    {
        get { return ((RectTransform)transform).offsetMin; }
        set { ((RectTransform)transform).offsetMin = value;  }
    }

    public Vector2 StandaloneOffsetMin
    {
        get { return -((RectTransform)transform).offsetMax; }
    }

    private void Awake()
    {
        if (PlatformDefines.Standalone)
        {
            OffsetMin = StandaloneOffsetMin;
        }
    }
}
