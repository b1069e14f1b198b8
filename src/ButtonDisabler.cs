/*
 * Greys out a button by setting its sprite to disabledColor and turning off its
 * PrivarenButtonScale, and restores the color captured at Start when it is enabled again.
 */
using UnityEngine;

/**
 * Add this script to a button to enable the disabling of the button
 */
public class ButtonDisabler : MonoBehaviour {

    public Color disabledColor;
    public UISprite buttonSprite;

    private Color defaultColor;
    private bool isDisabled = false;
    private bool initialized = false;
	private PrivarenButtonScale buttonScale;

    void Start() {
        Initialize();
        SetDisabled(isDisabled);
    }

    public bool IsDisabled() {
        return isDisabled;
    }

    private void Initialize() {
        if (!initialized) {
            initialized = true;
            defaultColor = buttonSprite.color;
            buttonScale = this.GetComponent<PrivarenButtonScale>();
        }
    }

    /**
     * Disable or enable the button
     */
    public void SetDisabled(bool disabled) {
        isDisabled = disabled;
        // Calls made before Start only record the state, and Start applies it once the default
        // color has been captured.
        if (initialized) {
            buttonSprite.color = disabled ? disabledColor : defaultColor;
            EnablePrivarenButtonScale(!disabled);
        }
    }

	private void EnablePrivarenButtonScale(bool enable) {
		// Buttons without that scale component only change color.
		if (buttonScale != null) {
			buttonScale.enabled = enable;
		}
	}
}
