/*
 * Animates an on/off switch: setting ToggledOn fires onChange and starts a fade, which Update
 * advances each frame to slide the knob and blend the background color.
 */
using UnityEngine;
using System.Collections.Generic;

public class ios7Toggle : MonoBehaviour {
	public UILabel toggleLabel;
	public Transform toggleFgTransform;
	public UIWidget toggleBg;
	public float toggleFgOffset = 25f;

	public Color toggleOnBgColor;
	public Color toggleOffBgColor;

	private float toggleStatusFade = 0f;
	private float toggleStatusFadeSpeed = 0f;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool toggledOn = false;

	public bool ToggledOn {
		get {
			return toggledOn;
		}
		set {
			toggledOn = value;
			// At ten per second, a full slide from 0 to 1 takes about a tenth of a second.
			toggleStatusFadeSpeed = toggledOn ? 10f : -10f;
			if (EventDelegate.IsValid(onChange)) EventDelegate.Execute(onChange);
		}
	}

	public void OnClick(){
		ToggledOn = !ToggledOn;
	}
	// Update is called once per frame
	void Update () {
		if (toggleStatusFadeSpeed != 0) {
			toggleStatusFade += Time.smoothDeltaTime * toggleStatusFadeSpeed;
			// Stops once the fade passes its end in the current direction; the clamp below still
			// sets this frame's final position.
			if ((toggleStatusFadeSpeed > 0 && toggleStatusFade > 1f) ||
				(toggleStatusFadeSpeed < 0 && toggleStatusFade < 0f)) {
				toggleStatusFadeSpeed = 0;
			}

			toggleStatusFade = Mathf.Clamp(toggleStatusFade, 0f, 1f);

			// Fade 0 puts the knob at -offset and 1 at +offset; with 25, a fade of 0.5 centers it
			// at 0.
			toggleFgTransform.SetLocalPositionX (Mathf.Lerp (-toggleFgOffset, toggleFgOffset, toggleStatusFade));
			toggleBg.color = Color.Lerp (toggleOffBgColor, toggleOnBgColor, toggleStatusFade);
		}
	}
}
