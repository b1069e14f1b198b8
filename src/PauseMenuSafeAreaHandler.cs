/*
 * Widens the panel by the safe area's left inset. The first call caches the original width, and
 * each call sets the width to that cached value plus rect.xMin times 1334, so repeated calls don't
 * accumulate.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class PauseMenuSafeAreaHandler : SafeAreaHandler
{
    private RectTransform rectTransform;
    private float baseWidth;

    protected override void SetSafeArea(Rect rect)
    {
        if(rectTransform == null)
        {
            rectTransform = (RectTransform)transform;
            baseWidth = rectTransform.sizeDelta.x;
        }
        rectTransform.sizeDelta = new Vector2(
            baseWidth +  rect.xMin * 1334,
            rectTransform.sizeDelta.y);
    }
}
