/*
 * Tints a fixed set of images and texts with a challenge's accent color, and restores each
 * graphic's original color when given a null challenge. The originals are captured on the first
 * Populate call only, so they reflect whatever colors the graphics had at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class ChallengeColoring : MonoBehaviour
{
    public WeeklyChallenge WeeklyChallenge { get; private set; }
    public Image[] Images;
    public Text[] Texts;

    Dictionary<UnityEngine.UI.Graphic, Color> defaultColors;

    public void Populate(WeeklyChallenge weeklyChallenge)
    {
        WeeklyChallenge = weeklyChallenge;

        if (defaultColors == null)
        {
            defaultColors = new Dictionary<UnityEngine.UI.Graphic, UnityEngine.Color>();

            foreach (var image in Images)
            {
                // Dictionary.Add throws if one graphic is listed twice.
                defaultColors.Add(image, image.color);
            }

            foreach (var text in Texts)
            {
                defaultColors.Add(text, text.color);
            }
        }

        if (WeeklyChallenge == null)
        {
            foreach (var image in Images)
            {
                image.color = defaultColors[image];
            }

            foreach (var text in Texts)
            {
                text.color = defaultColors[text];
            }

            return;
        }

        foreach (var image in Images)
        {
            // Images are recolored through ButtonAnimator, while texts are assigned directly.
            ButtonAnimator.ChangeGraphicColor(image, WeeklyChallenge.AccentColor);
        }

        foreach (var text in Texts)
        {
            text.color = WeeklyChallenge.AccentColor;
        }
    }
}
