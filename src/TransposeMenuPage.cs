/*
 * Transpose submenu that hides itself whenever the gameplay play status changes. The handler is
 * attached in Awake and removed in OnDestroy. VisualOctaveShift is a shared static value that
 * starts at zero.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Zenject;

public class TransposeMenuPage : SimpleMenuPage<TransposeMenuPage>
{
    public static int VisualOctaveShift = 0;

    protected override void Awake()
    {
        base.Awake();
        MainGameplayController.OnPlayStatusChanged += HandleOnPlayStatusChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MainGameplayController.OnPlayStatusChanged -= HandleOnPlayStatusChanged;
    }

    private void HandleOnPlayStatusChanged(PlaybackState when)
    {
        Hide();
    }
}
