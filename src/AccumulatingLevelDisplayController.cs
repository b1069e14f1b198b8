using UnityEngine;
using UnityEngine.UI;

public class AccumulatingLevelDisplayController : LevelDisplayBaseController
{
    public Text MaxLevelText;
    public int MaxLevel = 15;

    private const float IncreaseAmount = 0.02f;

    protected void Awake()
    {
        if (MaxLevelText != null)
        {
            MaxLevelText.text = '/' + MaxLevel.ToString();
        }
    }

    protected override float CalculateDisplayedLevel()
    {
        // Each step is 2% of the larger of Level and DisplayedLevel, so counting from zero takes
        // about 50 steps; Level 10 steps by 0.2.
        var increase = Mathf.Max(Level, DisplayedLevel) * IncreaseAmount;

        // Within one step, snap to Level to avoid overshooting.
        if (System.Math.Abs(Level - DisplayedLevel) < increase)
        {
            return Level;
        }

        return Level > DisplayedLevel ? DisplayedLevel + increase : DisplayedLevel - increase;
    }

    protected override float CalculateFillAmount()
    {
        return DisplayedLevel / MaxLevel;
    }
}
