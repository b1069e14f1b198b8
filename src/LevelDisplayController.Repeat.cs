using System;

/// <summary>
/// Controls level progress display.
/// </summary>
public class LevelDisplayController : LevelDisplayBaseController
{
    /// <summary>
    /// Sets max level in the game.
    /// If this MaxLevel is hit, the progress will be of 100%.
    /// </summary>
    /// <value>The max level.</value>
    public int MaxLevel { get; set; }

    protected override float CalculateDisplayedLevel()
    {
        // Snapping within 0.005 lets the easing finish instead of shrinking forever.
        if (Math.Abs(Level - DisplayedLevel) < 0.005f)
        {
            return Level;
        }

        // Each call closes one eighth of the remaining gap, so the shown level eases toward Level.
        var delta = (Level - DisplayedLevel) / 8f;

        return DisplayedLevel + delta;
    }

    protected override float CalculateFillAmount()
    {
        var floorLevel = (int)DisplayedLevel;
        if (floorLevel >= MaxLevel)
        {
            return 1f;
        }

        // Fractional part is progress through the current level: 3.4 fills 0.4.
        return DisplayedLevel - floorLevel;
    }
}
