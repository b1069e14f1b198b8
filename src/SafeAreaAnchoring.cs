/*
 * Narrows each listed panel horizontally by the safe area's left and right margins, which are
 * given as fractions of the screen. For example, with an area from 0.05 to 0.95, anchors from 0 to
 * 1 become 0.05 to 0.95. The offsets are added to the panels' current anchors, and the vertical
 * anchors are left unchanged.
 */
using UnityEngine;

public class SafeAreaAnchoring : SafeAreaHandler
{
    [Tooltip("Panels that the safe area should be applied to")]
    public RectTransform[] Panels;

    override protected void SetSafeArea(Rect area)
    {
        if (Panels == null || Panels.Length == 0)
            return;

        float anchorMinOffsetX = area.xMin;
        float anchorMaxOffsetX = 1 - area.xMax;

        foreach (var panel in Panels)
        {
            panel.anchorMin = new Vector2(panel.anchorMin.x + anchorMinOffsetX, panel.anchorMin.y);
            panel.anchorMax = new Vector2(panel.anchorMax.x - anchorMaxOffsetX, panel.anchorMax.y);
        }
    }
}
