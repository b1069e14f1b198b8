/*
 * A clickable on/off toggle that runs its onChange delegates on each change and, over several
 * frames, fades its label and sprite between the off and on colours.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoSpeederToggle : MonoBehaviour
{
    public UILabel toggleLabel;
    public UIWidget toggleSprite;
    public Color toggleOnColor;
    public Color toggleOffColor;

    private float toggleStatusFade;
    private float toggleStatusFadeSpeed;

    private bool toggledOn;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    public bool ToggledOn
    {
        get { return toggledOn; }
        set
        {
            toggledOn = value;
            // The sign gives the fade direction; at 10 per second a full fade takes about a tenth
            // of a second.
            toggleStatusFadeSpeed = toggledOn ? 10f : -10f;

            if (EventDelegate.IsValid(onChange))
            {
                EventDelegate.Execute(onChange);
            }
        }
    }

    public void OnClick()
    {
        ToggledOn = !ToggledOn;
    }

    private void Update()
    {
        // Speed is zero until the first toggle and again once a fade ends, so colours are only
        // written while fading.
        if (toggleStatusFadeSpeed != 0f)
        {
            toggleStatusFade += Time.smoothDeltaTime * toggleStatusFadeSpeed;

            if ((toggleStatusFadeSpeed > 0f && toggleStatusFade > 1f) || (toggleStatusFadeSpeed < 0f && toggleStatusFade < 0f))
            {
                toggleStatusFadeSpeed = 0f;
            }

            toggleStatusFade = Mathf.Clamp(toggleStatusFade, 0f, 1f);

            toggleLabel.color = Color.Lerp(toggleOffColor, toggleOnColor, toggleStatusFade);
            toggleSprite.color = Color.Lerp(toggleOffColor, toggleOnColor, toggleStatusFade);
        }
    }
}
