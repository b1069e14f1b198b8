using UnityEngine;

/// <summary>
/// A check of a page's input settings, made from its Update: every Nth frame it logs the canvas
/// group's alpha and whether it takes input. With assert, a group that is fully faded out but still
/// blocks raycasts (an invisible page swallowing the player's taps) is logged as an error.
/// </summary>
public static class InteractionSettingsTest
{
    public const int EveryNthFrame = 60;

    public static void LogEveryNthFrame(CanvasGroup canvasGroup, bool assert)
    {
        if (canvasGroup == null || Time.frameCount % EveryNthFrame != 0)
        {
            return;
        }
        Debug.Log(canvasGroup.name + ": alpha " + canvasGroup.alpha + ", interactable " + canvasGroup.interactable + ", blocks raycasts " + canvasGroup.blocksRaycasts);
        if (assert && canvasGroup.alpha <= 0f && canvasGroup.blocksRaycasts)
        {
            Debug.LogError(canvasGroup.name + " is invisible but blocks raycasts");
        }
    }
}
