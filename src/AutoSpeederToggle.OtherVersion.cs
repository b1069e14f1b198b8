/*
 * Flips an on/off flag on each click, runs the `onChange` actions on every set, and fades the
 * label and image colours between the off and on colours. The setter only picks a fade direction;
 * `Update` moves the fade value each frame until it passes 0 or 1.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AutoSpeederToggle : MonoBehaviour
{

    public UnityEngine.UI.Text ToggleLabel;
    public UnityEngine.UI.Image ToggleImage;

    public Color ToggleOnColor;
    public Color ToggleOffColor;

    public bool ToggledOn
    {
        get { return toggledOn; }
        set
        {
            toggledOn = value;
            // A speed of ±10 per second means a full fade takes about 0.1 seconds. The sign picks
            // the direction.
            toggleStatusFadeSpeed = toggledOn ? 10f : -10f;
			
			// This runs on every assignment, even when the new value equals the old one.
			if (OnChangeAction.IsValid(onChange)) {
				OnChangeAction.Execute(onChange);
			}
        }
    }

    public List<OnChangeAction> onChange = new List<OnChangeAction>();

    float toggleStatusFade;
    float toggleStatusFadeSpeed;

    bool toggledOn;

    public void OnClick()
    {
        ToggledOn = !ToggledOn;
    }

    void Update()
    {
        if (toggleStatusFadeSpeed != 0f)
        {
            toggleStatusFade += Time.smoothDeltaTime * toggleStatusFadeSpeed;
            // The speed is zeroed once the fade overshoots, but the clamp and colour writes below
            // still run in that frame. This way the final colour lands exactly on the end colour.
            if ((toggleStatusFadeSpeed > 0f && toggleStatusFade > 1f) ||
                (toggleStatusFadeSpeed < 0f && toggleStatusFade < 0f))
            {
                toggleStatusFadeSpeed = 0f;
            }

            toggleStatusFade = Mathf.Clamp(toggleStatusFade, 0f, 1f);
            ToggleLabel.color = Color.Lerp(ToggleOffColor, ToggleOnColor, toggleStatusFade);
            ToggleImage.color = Color.Lerp(ToggleOffColor, ToggleOnColor, toggleStatusFade);
        }
    }
}
