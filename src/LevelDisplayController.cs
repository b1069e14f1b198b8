/*
 * Eases the display toward the target by one eighth of the remaining gap per frame and snaps to it
 * once within 0.005. For example, going from 2 to 3, the first step gives 2.125.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class LevelDisplayController : LevelDisplayBaseController
{
    public int MaxLevel { get; set; }

    protected override float CalculateDisplayedLevel()
    {
        if(Math.Abs(Level - DisplayedLevel) < 0.005f)
        {
            return Level;
        }

        const float incrementFraction = 1f / 8;
        float increaseAmount = (Level - DisplayedLevel) * incrementFraction;
        return DisplayedLevel + increaseAmount;
    }

    protected override float CalculateFillAmount()
    {
        // At or above MaxLevel the bar is full; otherwise the fractional part fills it, so 3.4
        // gives 0.4.
        int intDisplayedLevel = (int)DisplayedLevel;
        return intDisplayedLevel >= MaxLevel ? 1f : DisplayedLevel - intDisplayedLevel;
    }
}
