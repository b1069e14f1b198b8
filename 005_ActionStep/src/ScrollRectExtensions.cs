using UnityEngine;

public static class ScrollRectExtensions
{
    //Places the unit at the given index along the axis.
    public static void SetPosition(this FrugalScrollRectUnit unit, int index, RectTransform.Axis axis)
    {
        // This uses the unit's own rect size, and only the scrolling-axis coordinate changes. For
        // example, index 3 with height 120 gives 360.
        Vector2 unitSize = unit.RectTransform.rect.size;
        unit.RectTransform.anchoredPosition = (axis == RectTransform.Axis.Horizontal)
            ? new Vector2(index * unitSize.x, unit.RectTransform.anchoredPosition.y)
            : new Vector2(unit.RectTransform.anchoredPosition.x, index * unitSize.y);
    }

    //Shows or hides the unit.
    public static void Activate(this FrugalScrollRectUnit unit, bool active)
    {
        unit.RectTransform.gameObject.SetActive(active);
    }
}
