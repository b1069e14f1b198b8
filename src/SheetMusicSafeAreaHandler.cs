/*
 * Moves the element's left anchor right by the safe area's xMin, keeping its vertical anchor.
 */
using UnityEngine;

public class SheetMusicSafeAreaHandler : SafeAreaHandler 
{
	private RectTransform rectTransform;
	private Vector2 originalAnchorMin;

	protected override void SetSafeArea(Rect safeArea)
	{
		// The first call caches the starting anchor, so repeats don't add up: starting at 0.1 with
		// xMin 0.05, every call gives 0.15.
		if (rectTransform == null)
		{
			rectTransform = (RectTransform)transform;
			originalAnchorMin = rectTransform.anchorMin;
		}
		var oldAnchorMin = rectTransform.anchorMin;
		var newAnchorMin = new Vector2(originalAnchorMin.x + safeArea.xMin, oldAnchorMin.y);
		rectTransform.anchorMin = newAnchorMin;
	}
}
