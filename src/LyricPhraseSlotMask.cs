/*
 * Draws the lit part of one lyric line as a width-limited mask over a copy of the line's text.
 * SetPhrase fixes the text and its full width, then SetProgress shrinks or grows the mask to a
 * fraction of that width, so SetPhrase must be called before progress values mean anything.
 * Palette colors come from fixed lookup tables keyed by LyricColorPalette.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This represents the soon-to-be-visible progress indicator of a linked phrase.
/// </summary>
public class LyricPhraseSlotMask : MonoBehaviour
{
    #region Text colors

    public static readonly Color32 PerformModeMaskGradientBottomColor = new Color32(230, 246, 224, 230);
    public static readonly Color32 PracticeModeMaskGradientBottomColor = new Color32(221, 249, 255, 255);
    public static readonly Color32 ShowingPopupGradientBottomColor = new Color32(215, 215, 215, 255);

    public static readonly Color32 PerformModeMaskShadowColor = new Color32(85, 137, 60, 51);
    public static readonly Color32 PracticeModeMaskShadowColor = new Color32(67, 118, 176, 51);
    public static readonly Color32 ShowingPopupMaskShadowColor = new Color32(84, 89, 97, 255);

    #endregion Text colors

    #region Prefab references

    [SerializeField]
    RectTransform rect;
    [SerializeField]
    Text phrase;
    [SerializeField]
    RectTransform textRect;
    [SerializeField]
    VerticalColorGradient verticalColorGradient;

    #endregion Prefab references

    /// <summary>
    /// Added to every horizontal position given to SetPosition.
    /// </summary>
    const float PositionOffset = 2f;

    /// <summary>
    /// Real time, in seconds since startup, of the latest SetProgress call.
    /// </summary>
    public float LastUpdateTimeStamp { get; private set; }

    /// <summary>
    /// Looking up a LyricColorPalette with no entry here throws KeyNotFoundException.
    /// </summary>
    readonly Dictionary<LyricColorPalette, Color> gradientColorPalette = new Dictionary<LyricColorPalette, Color>
    {
        {LyricColorPalette.Default, PerformModeMaskGradientBottomColor},
        {LyricColorPalette.PracticeMode, PracticeModeMaskGradientBottomColor},
        {LyricColorPalette.ShowingPopup, ShowingPopupGradientBottomColor}
    };

    readonly Dictionary<LyricColorPalette, Color> shadowColorPalette = new Dictionary<LyricColorPalette, Color>
    {
        {LyricColorPalette.Default, PerformModeMaskShadowColor},
        {LyricColorPalette.PracticeMode, PracticeModeMaskShadowColor},
        {LyricColorPalette.ShowingPopup, ShowingPopupMaskShadowColor}
    };

    /// <summary>
    /// Sets the phrase.
    /// </summary>
    /// <param name="text">Phrase.</param>
    /// <param name="length">Length.</param>
    public void SetPhrase(string text, float length)
    {
        // Skips work when neither text nor width changed, so repeated calls with the same line
        // cost nothing.
        if (phrase.text == text && textRect.GetSizeDeltaX() == length)
        {
            return;
        }

        phrase.text = text;
        textRect.SetSizeDeltaX(length);
        // Shifts the mask left by half the width so the line is centered on its anchor; a length
        // of 400 puts it at x = -200.
        rect.SetPosX(-(length / 2));
    }

    public void SetColorPalette(LyricColorPalette colorPalette)
    {
        verticalColorGradient.BottomColor = gradientColorPalette[colorPalette];
    }

    /// <summary>
    /// This represents how many lit characters this phrase contains.
    /// </summary>
    /// <param name="progress">Progress.</param>
    public void SetProgress(float progress)
    {
        // The mask width is the full text width scaled by progress; width 400 at progress 0.25
        // gives 100.
        rect.SetSizeDeltaX(textRect.GetSizeDeltaX() * progress);
        LastUpdateTimeStamp = Time.realtimeSinceStartup;
    }

    public void SetFontSize(int fontSize)
    {
        phrase.fontSize = fontSize;
    }

    public void SetPosition(float position)
    {
        position += PositionOffset;
        rect.SetAnchoredPositionX(position);
    }
}
