/*
 * Lets a UI button raise one of two static events, chosen by its inspector-set buttonType;
 * TunerHistory listens to the auto-button event.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tuner_ButtonScript : MonoBehaviour
{
    public enum ButtonType {
        None = 0,
        AutoButton = 3,
        TuningName = 4
    }

    public delegate void OnPressedHandler();
    public static event OnPressedHandler OnPressed_AutoButton;
    public static event OnPressedHandler OnPressed_Tuningname;

    public ButtonType buttonType;

    /// <summary>
    /// Called from the button's click; None or any unmapped value only logs a warning.
    /// </summary>
    public void Pressed()
    {
        switch(buttonType) {

            case ButtonType.AutoButton: {
                    if(OnPressed_AutoButton != null) {
                        OnPressed_AutoButton();
                    }
                    break;
                }
            case ButtonType.TuningName: {
                    if(OnPressed_Tuningname != null) {
                        OnPressed_Tuningname();
                    }
                    break;
                }
            default:
                Debug.LogWarning("Missing implementation: " + buttonType);
                break;
        }
    }
}
