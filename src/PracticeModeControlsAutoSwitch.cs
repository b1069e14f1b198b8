/*
 * Pauses the practice controls' timer while the pointer hovers over this object, restarts it when
 * the pointer leaves, and resets it on click.
 */
using UnityEngine;

public class PracticeModeControlsAutoSwitch : MonoBehaviour {

    public PracticeModeControlsUI practiceModeControlsUI;

    private void OnHover(bool hover) {
       if (hover) {
            practiceModeControlsUI.StopTimer();
        } else {
            practiceModeControlsUI.StartTimer();
        }
    }

    private void OnClick() {
        practiceModeControlsUI.ResetTimer();
    }
}
