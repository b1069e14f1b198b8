using UnityEngine;

public static class ScrollRectExtensions
{
    //Places the unit at the given index along the axis.
    public static void SetPosition(this IFrugalScrollUnit unit, int index, RectTransform.Axis axis)
    {
        // This uses the unit's own rect size, and only the scrolling-axis coordinate changes. For
        // example, index 3 with height 120 gives 360.
        Vector2 unitSize = unit.RectTransform.rect.size;
        unit.RectTransform.anchoredPosition = (axis == RectTransform.Axis.Horizontal)
            ? new Vector2(index * unitSize.x, unit.RectTransform.anchoredPosition.y)
            : new Vector2(unit.RectTransform.anchoredPosition.x, index * unitSize.y);
    }

    //Shows or hides the unit.
    public static void Activate(this IFrugalScrollUnit unit, bool active)
    {
        unit.RectTransform.gameObject.SetActive(active);
    }

    //True when some part of the rect lies inside the viewport. Both are compared by their world
    //corners, measured in canvas units (world units divided by the canvas scale factor).
    public static bool IsVisibleIn(this RectTransform rectTransform, RectTransform viewport, float canvasScaleFactor)
    {
        float scale = canvasScaleFactor > 0f ? canvasScaleFactor : 1f;
        Vector3[] unitCorners = new Vector3[4];
        Vector3[] viewportCorners = new Vector3[4];
        rectTransform.GetWorldCorners(unitCorners);
        viewport.GetWorldCorners(viewportCorners);

        // Corner 0 is bottom left and corner 2 top right.
        float overlapX = Mathf.Min(unitCorners[2].x, viewportCorners[2].x) - Mathf.Max(unitCorners[0].x, viewportCorners[0].x);
        float overlapY = Mathf.Min(unitCorners[2].y, viewportCorners[2].y) - Mathf.Max(unitCorners[0].y, viewportCorners[0].y);
        return overlapX / scale > 0f && overlapY / scale > 0f;
    }
}
