using UnityEngine;

/// Makes the handled object avoid left edge overlay in the landscape mode
[RequireComponent(typeof(RectTransform))]
public class PauseMenuSafeAreaHandler : SafeAreaHandler
{
    private RectTransform rectTransform;
    private float originalSizeDeltaX;

    protected override void SetSafeArea(Rect safeArea)
    {
        // The original width is captured once, so repeated safe-area updates don't stack.
        if (rectTransform == null)
        {
            rectTransform = transform as RectTransform;
            originalSizeDeltaX = rectTransform.sizeDelta.x;
        }

        // Example: original width 200 and xMin 0.05 give 200 + 0.05 * 1334 = 266.7.
        rectTransform.sizeDelta = new Vector2(originalSizeDeltaX + safeArea.xMin * 1334f, rectTransform.sizeDelta.y);
    }
}
