/*
 * Animates the voice-game background and its edge gradients toward one of three color pairs,
 * chosen from the practice-mode flag and the popup-showing event. Both handlers only record state
 * and pick a palette, then call UpdateColors, which looks up the pair and starts one-second
 * DOTween fades on the background material and the edge gradients. The inPracticeMode field is
 * shared state that lets the popup handler return to the right mode palette when a popup closes.
 */
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This component controls the color of the background gradients used in
/// voice games. The background gradient has a different color at the top
/// and bottom, which this component controls. It also controls the color
/// of the gradients in the bottom-left and bottom-right corners, which
/// uses the same color used for the top ans bottom of the background gradient.
/// There are two different colors used during the game, one used during
/// practice mode and one used during perform mode. This component animates
/// and changes from one to the other when the user switches modes. There is
/// also a color used when a popup is displaying.
/// </summary>
public class VoiceBackgroundColorController : MonoBehaviour
{
    [SerializeField]
    Image leftGradientImage;
    [SerializeField]
    Image rightGradientImage;
    [SerializeField]
    RectTransform leftGradientRect;
    [SerializeField]
    RectTransform rightGradientRect;
    [SerializeField]
    VerticalColorGradient leftVerticalGradient;
    [SerializeField]
    VerticalColorGradient rightVerticalGradient;
    [SerializeField]
    MeshRenderer backgroundGradient;

    /// <summary>
    /// Length in seconds of every color tween started here.
    /// </summary>
    const float ColorFadeDuration = 1f;
    /// <summary>
    /// Width applied to both edge gradient rects in Start.
    /// </summary>
    const float GradientWidth = 35f;

    Colors practiceColors;
    Colors performColors;
    Colors popupColors;
    ColorPalette currentPalette;
    /// <summary>
    /// Filled in Start and keyed by currentPalette in UpdateColors.
    /// </summary>
    Dictionary<ColorPalette, Colors> colorPalettes;

    readonly CompositeDisposable subscriptions = new CompositeDisposable();

    bool inPracticeMode;
    /// <summary>
    /// Both gates the left-gradient tweens and sets whether the left gradient object is active; it
    /// is false unless set elsewhere.
    /// </summary>
    bool leftGradientEnabled;

    void Start()
    {
        MainGameplayController.LegacyPracticeModeEnabled
            .Subscribe(HandlePracticeModeEnabled).AddTo(subscriptions);
        GameplayStatusNotifierUI.OnDisplayingPopup += HandleShowingPoup;

        practiceColors = new Colors(ScoreMultiplierColorChanger.backgroundColors.VoicePracticeModeBackgroundBright,
            ScoreMultiplierColorChanger.backgroundColors.VoicePracticeModeBackgroundDark);
        performColors = new Colors(ScoreMultiplierColorChanger.backgroundColors.VoicePerformModeBackgroundBright,
            ScoreMultiplierColorChanger.backgroundColors.VoicePerformModeBackgroundDark);
        // The same color is used for top and bottom, so the popup background is a flat color
        // rather than a gradient.
        popupColors = new Colors(ScoreMultiplierColorChanger.backgroundColors.ShowingPopupColor,
            ScoreMultiplierColorChanger.backgroundColors.ShowingPopupColor);

        colorPalettes = new Dictionary<ColorPalette, Colors>()
        {
            {ColorPalette.PerformMode, performColors},
            {ColorPalette.PracticeMode, practiceColors},
            {ColorPalette.ShowingPopup, popupColors}
        };

        RectTransformTools.SetWidth(leftGradientRect, GradientWidth);
        RectTransformTools.SetWidth(rightGradientRect, GradientWidth);
        // With the flag at its default of false, the left gradient starts hidden and
        // UpdateEdgeGradientColor skips it.
        leftGradientRect.gameObject.SetActive(leftGradientEnabled);
    }

    void OnDestroy()
    {
        // Clearing disposes the practice-mode subscription, and the static event is unhooked so it
        // no longer holds or calls a destroyed component.
        subscriptions.Clear();
        GameplayStatusNotifierUI.OnDisplayingPopup -= HandleShowingPoup;
    }

    void HandlePracticeModeEnabled(bool isEnabled)
    {
        inPracticeMode = isEnabled;

        // A mode change replaces the palette even while a popup is showing.
        currentPalette = inPracticeMode
            ? ColorPalette.PracticeMode
            : ColorPalette.PerformMode;

        UpdateColors();
    }

    void HandleShowingPoup(bool isShowingPopup)
    {
        if(isShowingPopup)
        {
            currentPalette = ColorPalette.ShowingPopup;
        }
        else
        {
            // On popup close, inPracticeMode decides which mode palette comes back.
            currentPalette = inPracticeMode
                ? ColorPalette.PracticeMode
                : ColorPalette.PerformMode;
        }
        UpdateColors();
    }

    void UpdateColors()
    {
        var currentColors = colorPalettes[currentPalette];
        UpdatedBackgroundColor(currentColors);
        UpdateEdgeGradientColor(currentColors);
    }

    void UpdatedBackgroundColor(Colors colors)
    {
        // Each tween starts from the color currently on the material, so a switch during a fade
        // continues from the partly faded color; the top color goes to _BaseColor and the bottom
        // color to _ColorOnChannel.
        DOTween.To(() => backgroundGradient.material.GetColor("_BaseColor"),
            (color) => backgroundGradient.material.SetColor("_BaseColor", color),
            colors.TopColor, ColorFadeDuration);
        DOTween.To(() => backgroundGradient.material.GetColor("_ColorOnChannel"),
            (color) => backgroundGradient.material.SetColor("_ColorOnChannel", color),
            colors.BottomColor, ColorFadeDuration);
    }

    void UpdateEdgeGradientColor(Colors colors)
    {
        if(leftGradientEnabled)
        {
            DOTween.To(() => GetTopColor(leftVerticalGradient),
                (color) => SetTopColor(leftVerticalGradient, leftGradientImage, color),
                colors.TopColor, ColorFadeDuration);
            DOTween.To(() => GetBottomColor(leftVerticalGradient),
                (color) => SetBottomColor(leftVerticalGradient, leftGradientImage, color),
                colors.BottomColor, ColorFadeDuration);
        }

        // The right gradient is always animated, regardless of leftGradientEnabled.
        DOTween.To(() => GetTopColor(rightVerticalGradient),
            (color) => SetTopColor(rightVerticalGradient, rightGradientImage, color),
            colors.TopColor, ColorFadeDuration);
        DOTween.To(() => GetBottomColor(rightVerticalGradient),
            (color) => SetBottomColor(rightVerticalGradient, rightGradientImage, color),
            colors.BottomColor, ColorFadeDuration);
    }

    Color GetTopColor(VerticalColorGradient gradient)
    {
        return gradient.TopColor;
    }

    Color GetBottomColor(VerticalColorGradient gradient)
    {
        return gradient.BottomColor;
    }

    void SetTopColor(VerticalColorGradient gradient, Image gradientImage, Color color)
    {
        gradient.TopColor = color;
        // Marking the vertices dirty makes the UI rebuild the image mesh, so the new gradient
        // color appears on every tween step.
        gradientImage.SetVerticesDirty();
    }

    void SetBottomColor(VerticalColorGradient gradient, Image gradientImage, Color color)
    {
        gradient.BottomColor = color;
        gradientImage.SetVerticesDirty();
    }

    /// <summary>
    /// Top and bottom colors for one palette, used by both the background material and the edge
    /// gradients.
    /// </summary>
    struct Colors
    {
        public Color TopColor;
        public Color BottomColor;

        public Colors(Color topColor, Color bottomColor)
        {
            TopColor = topColor;
            BottomColor = bottomColor;
        }
    }
}
