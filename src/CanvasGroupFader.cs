using DG.Tweening;
using UnityEngine;

/// <summary>
/// Fades between two views of a page: the shown view fades out and stops taking input while the
/// next one fades in and takes it. Speed is in alpha per second (4 fades in a quarter second).
/// </summary>
public static class CanvasGroupFader
{
    public static void CrossFade(CanvasGroup from, CanvasGroup to, float speed)
    {
        var duration = speed > 0f ? 1f / speed : 0f;
        if (from != null && from != to)
        {
            from.interactable = false;
            from.blocksRaycasts = false;
            from.DOFade(0f, duration);
        }
        if (to != null)
        {
            to.interactable = true;
            to.blocksRaycasts = true;
            to.DOFade(1f, duration);
        }
    }
}
