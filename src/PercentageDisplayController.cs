using UnityEngine;
using System;
using UnityEngine.UI;

public class PercentageDisplayController : LevelDisplayBaseController
{
    //Note, this could exhibit unexpected behavior when the value is actually on percent value in the UI.
    //This is probably fine with what we're doing at the moment with percent values.
    const float IncreaseAmount = 0.02f;
protected override float CalculateDisplayedLevel()
    {
        // Each step is 2% of the target. Going from 0 to 50 moves 1 per frame and snaps once
        // within one step.
        float increaseAmount = Level * IncreaseAmount;

        if (increaseAmount <= 0 || Math.Abs(Level - DisplayedLevel) <= increaseAmount)
        {
            return Level;
        }

        return DisplayedLevel + Math.Sign(Level - DisplayedLevel) * increaseAmount;
    }

    protected override float CalculateFillAmount()
    {
        // Level uses a 0–100 scale, so 75 gives a fill of 0.75.
        return (DisplayedLevel / 100);
    }
    protected override void SetText(Text text, int value)
    {
        text.text = value + "%";
    }
}
