/*
 * Recolors the fill, the text and a quarter-alpha background by the displayed whole level before
 * each step, using white at level 0. It fills the bar in whole-level steps.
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
            int intDisplayedLevel = (int)DisplayedLevel;
            Color color = intDisplayedLevel == 0 ? Color.white : LevelRange.GetLevelColor(intDisplayedLevel);

            FillImage.color = color;
            LevelText.color = color;
            BackgroundImage.color = new Color(color.r, color.g, color.b, 0.25f);
        }

        return base.CalculateDisplayedLevel();
    }

    protected override float CalculateFillAmount()
    {
        // Floor makes the fill grow one whole level at a time, so 2.7 with MaxLevel 10 gives 0.2.
        return Mathf.Floor(DisplayedLevel) / MaxLevel;
    }
}
