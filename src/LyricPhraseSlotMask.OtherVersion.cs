/*
 * Draws a clipped copy of a phrase's text whose visible width grows with progress, giving a
 * sung-so-far highlight. SetPhrase sizes the text and centers the mask on it. SetProgress widens
 * the mask to that fraction of the text width and records when this happened.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utilities;

public class LyricPhraseSlotMask : MonoBehaviour
{

    [SerializeField]
    private RectTransform rect;

    [SerializeField]
    private Text phrase;

    [SerializeField]
    private RectTransform textRect;

    [SerializeField]
    private VerticalColorGradient verticalColorGradient;

    [SerializeField]
    private Shadow shadow;

    public float LastUpdateTimeStamp { get; private set; }

    private const float PositionOffset = 2f;

    public void SetPhrase(string phraseText, float phraseWidth)
    {
        // Returns early when neither the text nor the width has changed, so the layout is not
        // redone.
        if (phrase.text == phraseText && textRect.Width() == phraseWidth)
        {
            return;
        }

        phrase.text = phraseText;
        textRect.SetWidth(phraseWidth);

        // Moves the left edge to half the width left of center; a width of 300 puts x at -150.
        rect.SetPosX(-phraseWidth / 2f);

    }

    public void SetPracticeModeColors(bool isPracticeModeActive)
    {
        var bottomColor = (Color32)(isPracticeModeActive ? ActiveUserSettings.PracticeModeMaskGradientBottom : ActiveUserSettings.PerformModeMaskGradientBottom);
        var shadowColor = (Color)(isPracticeModeActive ? ActiveUserSettings.PracticeModeMaskShadow : ActiveUserSettings.PerformModeMaskShadow);

        verticalColorGradient.BottomColor = bottomColor;
        shadow.effectColor = shadowColor;
    }

    public void SetProgress(float progress)
    {
        // For example, a text width of 300 at progress 0.4 gives a mask width of 120.
        rect.SetSizeDeltaX(textRect.Width() * progress);
        // The timestamp uses real time, so time-scale changes and pauses do not affect it.
        LastUpdateTimeStamp = UnityEngine.Time.realtimeSinceStartup;
    }

    public void SetFontSize(int fontSize)
    {
        phrase.fontSize = fontSize;
    }

    public void SetPosition(float position)
    {
        position += PositionOffset;
        rect.SetPosY(position);
    }
    
}
