/*
 * Shows either a "next" button or an instruction label naming the current instrument. It switches
 * to the button when a recording is evaluated as good, and back to the label when a new tablature
 * or sheet starts. A press raises the static OnPressed event once, and further presses are ignored
 * until the label state returns.
 */
using System;
using UnityEngine;

public class MiniGameNextButton : MonoBehaviour {
    public GameObject button;
    public GameObject text;

    public UILabel label;

    public Animation buttonAnimation;

    /// <summary>
    /// Blocks repeated presses; only DeactivateButton clears it.
    /// </summary>
    private bool pressed = false;

    public delegate void OnPressedEvent();

    public static event OnPressedEvent OnPressed;

    void Awake() {
        MiniGameRecord.OnEvaluatedGood += ActivateButton;

        MiniGameGeneralLogic.OnNewTablature += DeactivateButton;
        MiniGameGeneralLogic.OnNewSheet += DeactivateButton;
    }

    void OnDestroy() {
        MiniGameRecord.OnEvaluatedGood -= ActivateButton;

        MiniGameGeneralLogic.OnNewTablature -= DeactivateButton;
        MiniGameGeneralLogic.OnNewSheet -= DeactivateButton;
    }

    public void Init() {
        ActivateButton(false);
    }

    public void ButtonPressed() {
        // A press made while a menu is open is dropped without setting the flag, so a later press
        // still counts.
        if (MiniGameMenus.IsAnyMenuActive) return;
        if (pressed) return;

        pressed = true;

        if (OnPressed != null) {
            OnPressed();
        }
    }

    public void ChangeAnimation() {
        buttonAnimation.Play("ButtonAnimation");
    }

    public void ActivateButton(bool activate) {
        if (activate) {
            ActivateButton();
        } else {
            DeactivateButton();
        }
    }

    public void ActivateButton() {
        text.SetActive(false);
        button.SetActive(true);

        buttonAnimation.Play();
    }

    public void DeactivateButton() {
        pressed = false;
        label.text = "PLAY IT ON YOUR " + ProfileManager.CurrentInstrument.DisplayString().ToUpper();
        text.SetActive(true);
        button.SetActive(false);

        buttonAnimation.Stop();
        // Stopping the animation leaves the object at whatever scale it had reached, so the scale
        // is reset to one.
        buttonAnimation.transform.localScale = Vector3.one;
    }
}
