/*
 * Level meter that fills in whole-level steps and can recolor itself by the shown level.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolidLevelDisplayController : AccumulatingLevelDisplayController
{
    public Image BackgroundImage;
    public Text Label;
    public bool ColoringIsDynamic = true;

    protected override float CalculateDisplayedLevel()
    {
        if (ColoringIsDynamic)
        {
            var lvl = (int)DisplayedLevel;
            // Uses the level shown before this frame's step; level 0 is white, and the background
            // takes the same hue at quarter opacity.
            var color = lvl == 0 ? Color.white : (Color)LevelRange.GetLevelColor(lvl);
            FillImage.color = color;
            LevelText.color = color;
            BackgroundImage.color = new Color(color.r, color.g, color.b, 0.25f);
        }

        return base.CalculateDisplayedLevel();
    }

    protected override float CalculateFillAmount()
    {
        return Mathf.Floor(DisplayedLevel) / MaxLevel;
    }
}
