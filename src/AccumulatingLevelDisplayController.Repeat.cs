using System;
using UnityEngine;
using UnityEngine.UI;

public class AccumulatingLevelDisplayController : LevelDisplayBaseController
{
    private const float IncreaseAmount = 0.02f;

    public Text MaxLevelText;
    public int MaxLevel = 15;

    protected void Awake()
    {
        if (MaxLevelText != null)
        {
            // Shows the cap beside the level, e.g. "/15".
            MaxLevelText.text = '/' + MaxLevel.ToString();
        }
    }

    protected override float CalculateDisplayedLevel()
    {
        // Each frame steps by 2% of the larger of target and shown value, so climbing from zero
        // takes about 50 frames. Within one step of the target it snaps to Level.
        var inc = Mathf.Max(Level, DisplayedLevel) * IncreaseAmount;
        if (Math.Abs(Level - DisplayedLevel) < inc)
        {
            return Level;
        }
        return Level > DisplayedLevel ? DisplayedLevel + inc : DisplayedLevel - inc;
    }

    protected override float CalculateFillAmount()
    {
        return DisplayedLevel / MaxLevel;
    }
}
