/*
 * Percentage meter whose fill is the shown value over 100, with a percent sign after the text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PercentageDisplayController : LevelDisplayBaseController
{
    private const float IncreaseAmount = 0.02f;

    protected override float CalculateDisplayedLevel()
    {
        var inc = Level * IncreaseAmount;
        // The step is 2% of the target, so a target of 50 moves by 1 per frame; a target of zero
        // or less snaps at once.
        if (inc <= 0 || Math.Abs(Level - DisplayedLevel) <= inc)
        {
            return Level;
        }
        return DisplayedLevel + Math.Sign(Level - DisplayedLevel) * inc;
    }

    protected override float CalculateFillAmount()
    {
        return DisplayedLevel / 100f;
    }

    protected override void SetText(Text text, int value)
    {
        text.text = value + "%";
    }
}
