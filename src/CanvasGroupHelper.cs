using UnityEngine;

/// <summary>
/// Shows a canvas group to a degree: alpha is clamped to 0..1 (so T * 5 is fully shown from
/// T = 0.2 on), and the group only takes input (interactable, blocking raycasts) while it is
/// visible at all, so a faded-out menu or blocker can't be clicked.
/// </summary>
public static class CanvasGroupHelper
{
    public static void SetAlpha(CanvasGroup canvasGroup, float alpha)
    {
        alpha = Mathf.Clamp01(alpha);
        canvasGroup.alpha = alpha;
        bool visible = alpha > 0f;
        canvasGroup.interactable = visible;
        canvasGroup.blocksRaycasts = visible;
    }

    public static void SetActive(this CanvasGroup canvasGroup, float alpha)
    {
        SetAlpha(canvasGroup, alpha);
    }
}
