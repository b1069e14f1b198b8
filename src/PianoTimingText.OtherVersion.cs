/*
 * Drives one timing label made of a background image, a text and a shadow text, fading all three
 * by alpha from their own fixed colors. Awake gives each graphic its own ColorUpdater, which
 * RunFadeout later looks up, so Awake must run before any fade. SetText and SetFontSize keep the
 * text and shadow in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoTimingText : MonoBehaviour {
	public Image textBackground;
	public Text text;
	public Text textShadow;

	// we implicitly assume the colors don't have an alpha yet. When adding it, it will always use the same rgb
	private Color textBackgroundColor = new Color (0f, 0, 0, 0.4f);
	private Color timingTextColor = Color.white;
	private Color timingTextShadowColor = new Color (0, 0, 0, 0.25f);

	private const float textFadeoutSpeed = 0.7f;

	void Awake() {
		AddColorUpdater (textBackground);
		AddColorUpdater (text);
		AddColorUpdater (textShadow);
	}

	private void AddColorUpdater(Graphic graphic) {
		ColorUpdater backgroundUpdater = graphic.gameObject.AddComponent<ColorUpdater> ();
		backgroundUpdater.speed = textFadeoutSpeed;
		backgroundUpdater.colorSettables.Add (new GraphicColorSettable (graphic));
	}

	public void RunFadeout() {
		RunAlphaFadeOutFor (text, timingTextColor);
		RunAlphaFadeOutFor (textShadow, timingTextShadowColor);
		RunAlphaFadeOutFor (textBackground, textBackgroundColor);
	}

	private void RunAlphaFadeOutFor(Component comp, Color color) {
		ColorUpdater colorUpdater = (ColorUpdater)comp.GetComponent(typeof(ColorUpdater));
		Color startColor = color;
		startColor.a = 0f;
		colorUpdater.UpdateColors (startColor, color);
	}

	public void SetText(string textString) {
		text.text = textString;
		textShadow.text = textString;
		RectTransform bgRect = textBackground.gameObject.GetComponent<RectTransform>();
		// Background width adds half the text height as padding: a 100 by 20 text gives a 110 by
		// 20 box.
		bgRect.sizeDelta = new Vector2(text.preferredWidth + 0.5f * text.preferredHeight, text.preferredHeight);
	}

	public void SetFontSize(int size) {
		text.fontSize = size;
		textShadow.fontSize = size;
		int shadowOffset = Mathf.RoundToInt (size / 16f);
		// Font size 8 gives 0.5, which rounds to 0, so the offset is forced to 1 and small fonts
		// still get a one-unit shadow offset.
		if (shadowOffset == 0) {
			shadowOffset = 1;
		}
		ShadowUtils.SetShadowOffset (textShadow.transform, -shadowOffset);
	}
}
