/*
 * Draws one rotary mixer knob: UpdateValue writes a slider value, fills the colored rim and moves
 * the indicator dot around a circle, while FadeColor tweens the knob and rim colors with DOTween.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using UniRx;

/// <summary>
/// Interactable knob which can change various properties of Mixer.
/// </summary>
public class MixerKnob : MonoBehaviour
{
    #region Private Serialized Fields
    
    [SerializeField]
    private RectTransform knobRect;

    [SerializeField]
    private Image knob;
    
    [SerializeField]
    private Image rimForeground;

    [SerializeField]
    private Image rimBackground;

    [SerializeField]
    private RectTransform knobBlackDot;

    #endregion

    #region Public Fields

    public Slider Slider;
    public Color KnobColor;
    public int Radius;

    #endregion
    
    #region Private Constants

    /// <summary>
    /// The dot sweeps from 35 to 325 degrees, measured clockwise from straight down, which leaves a
    /// gap at the bottom; the rim fill spans 28 to 332 degrees.
    /// </summary>
    private const float AngleMin = 35f;
    private const float AngleMinFill = 28f;
    private const float AngleRange = 290f;
    private const float AngleRangeFill = 304f;
    private const float ShadeAlpha = 0.3f;
    private const float ColorFadeDuration = 0.5f;

    #endregion

    #region Public Methods

    public void UpdateValue(float value)
    {
        Slider.value = value;
        // Worked case: value 0.5 gives fill 152/360 + 28/360 = 0.5 and angle 180, which puts the
        // dot at the top.
        rimForeground.fillAmount = value * AngleRangeFill / 360 + AngleMinFill / 360;

        var angle = value * AngleRange + AngleMin;
        var knobPosition = CalculateKnobPosition(angle, Radius);
        knobBlackDot.SetAnchoredPositionX(knobPosition.Item1);
        knobBlackDot.SetAnchoredPositionY(knobPosition.Item2);
    }

    #endregion

    #region Private Methods

    private Tuple<float, float> CalculateKnobPosition(float angle, float r)
    {
        float x, y;

        // The four branches work out to x = -sin(angle) and y = -cos(angle), scaled by r; angle 90
        // gives (-r, 0) on the left, and 35 gives about (-0.57r, -0.82r) at the lower left.
        if (angle >= AngleMin && angle < 90)
        {
            angle = 90 - angle;
            x = -Mathf.Cos(angle * Mathf.PI / 180);
            y = -Mathf.Sin(angle * Mathf.PI / 180);
        }
        else if (angle >= 90 && angle < 180)
        {
            angle = angle - 90;
            x = -Mathf.Cos(angle * Mathf.PI / 180);
            y = Mathf.Sin(angle * Mathf.PI / 180);
        }
        else if (angle >= 180 && angle <= 270)
        {
            angle = 270 - angle;
            x = Mathf.Cos(angle * Mathf.PI / 180);
            y = Mathf.Sin(angle * Mathf.PI / 180);
        }
        else
        {
            angle = angle - 270;
            x = Mathf.Cos(angle * Mathf.PI / 180);
            y = -Mathf.Sin(angle * Mathf.PI / 180);
        }

        x *= r;
        y *= r;

        return Tuple.Create(x, y);
    }

    #endregion
    
    #region Public Color Methods

    public void FadeColor(Color? knobColor = null)
    {
        // With no color given, the knob's own KnobColor is used; the rim background gets the same
        // color at 0.3 alpha.
        var secondaryColor = knobColor ?? KnobColor;
        var thirdColor = secondaryColor;
        thirdColor.a = ShadeAlpha;

        knob.DOColor(secondaryColor, ColorFadeDuration);
        rimForeground.DOColor(secondaryColor, ColorFadeDuration);
        rimBackground.DOColor(thirdColor, ColorFadeDuration);
    }

    #endregion
}
