/*
 * Pulls this RectTransform's horizontal anchors in by the normalized safe-area insets and leaves
 * the vertical anchors as they are.
 */
using UnityEngine;

public class SafeAreaAnchoring : SafeAreaHandler
{
	private RectTransform rectTransform;
	private Vector2 originalAnchorMin;
	private Vector2 originalAnchorMax;

	protected override void SetSafeArea(Rect area)
	{
		if (rectTransform == null)
		{
			// The original anchors are captured only once, so later calls offset from them instead
			// of adding to earlier offsets.
			rectTransform = (RectTransform)transform;
			originalAnchorMin = rectTransform.anchorMin;
			originalAnchorMax = rectTransform.anchorMax;
		}

		float testMinOffset = area.xMin;
		float testMaxOffset = 1 - area.xMax;

		rectTransform.anchorMin = new Vector2(originalAnchorMin.x + testMinOffset, rectTransform.anchorMin.y);
		rectTransform.anchorMax = new Vector2(originalAnchorMax.x - testMaxOffset, rectTransform.anchorMax.y);
	}
}
