using UnityEngine;

/// <summary>
/// Small layout helpers for uGUI elements.
/// </summary>
public static class UIUtils
{
    /// <summary>
    /// Moves the left edge of a stretched element in from its parent's left edge by the given
    /// margin, leaving the right edge where it is.
    /// </summary>
    public static void SetLeftMargin(Transform transform, float margin)
    {
        var rectTransform = transform as RectTransform;
        if (rectTransform == null)
            return;
        rectTransform.offsetMin = new Vector2(margin, rectTransform.offsetMin.y);
    }

    /// <summary>
    /// Puts the element's local x position at the given value in pixels, keeping y and z.
    /// </summary>
    public static void SetHorizontalPositionInPixels(Transform transform, float x)
    {
        Vector3 position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }
}
