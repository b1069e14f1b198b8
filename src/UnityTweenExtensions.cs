/*
 * Clamps an alpha to 0–1 and writes it to a CanvasGroup only when it differs.
 */
using UnityEngine;

public static class UnityTweenExtensions
{
    public static void SetAlphaIfChanged(this CanvasGroup canvasGroup, float alpha)
    {
        alpha = Mathf.Clamp(alpha, 0f, 1f);
        if (canvasGroup.alpha != alpha)
        {
            canvasGroup.alpha = alpha;
        }
    }
}
