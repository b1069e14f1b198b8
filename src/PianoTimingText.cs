/*
 * Runs the fade of a timing label made of text, shadow and background. Awake gives each graphic
 * its own ColorUpdater at speed 0.7. RunFadeout asks each updater to go from its target color at
 * zero alpha to that target color. SetText and SetFontSize keep text and shadow in step and size
 * the background to fit.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoTimingText : MonoBehaviour {

    const float textFadeoutSpeed = 0.7f;
    Color textBackgroundColor = new Color(0,0,0, 0.4f);
    Color timingTextColor = Color.white;
    readonly Color timingTextShadowColor = new Color(0,0,0, 0.25f);

    public Image textBackground;
    public Text text;
    public Text textShadow;

    void Awake() {
        AddColorUpdater(textBackground);
        AddColorUpdater(text);
        AddColorUpdater(textShadow);
    }

    void AddColorUpdater(Graphic graphic) {
        ColorUpdater colorUpdater = graphic.gameObject.AddComponent<ColorUpdater>();
        colorUpdater.speed = textFadeoutSpeed;
        colorUpdater.colorSettables.Add(new LegacyGraphicColorSettable(graphic));
    }

    public void RunFadeout() {
        RunAlphaFadeOutFor(text, timingTextColor);
        RunAlphaFadeOutFor(textShadow, timingTextShadowColor);
        RunAlphaFadeOutFor(textBackground, textBackgroundColor);
    }

    void RunAlphaFadeOutFor(Component graphic, Color toColor) {
        ColorUpdater colorUpdater = (ColorUpdater)
            graphic.GetComponent(typeof(ColorUpdater));
        Color fromColor = toColor;
        fromColor.a = 0f;
        colorUpdater.UpdateColors(fromColor, toColor);
    }

    public void SetText(string txt) {
        text.text = txt;
        textShadow.text = txt;
        var rect = textBackground.gameObject.GetComponent<RectTransform>();
        // The background is the text's preferred width plus half a line height, by one line
        // height: 100 by 20 px of text gives 110 by 20.
        rect.sizeDelta = new Vector2(text.preferredWidth + 0.5f * text.preferredHeight, text.preferredHeight);
    }


    public void SetFontSize(int fontSize) {
        text.fontSize = fontSize;
        textShadow.fontSize = fontSize;
        // The shadow shifts about one pixel per 16 points of font size, so 48 gives 3. Small sizes
        // that round to 0 are raised to 1, so the shadow always stays visibly offset.
        int shadowPixelShiftAmt = Mathf.RoundToInt(fontSize / 16.0f);
        if  (shadowPixelShiftAmt == 0) {
            shadowPixelShiftAmt = 1;
        }
        textShadow.transform.LookDownAlongZAxisAndShiftXAxisBy(-shadowPixelShiftAmt);
    }
}
