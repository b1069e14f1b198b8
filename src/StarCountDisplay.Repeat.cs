/*
 * Shows a star score as "count/total" with a colored icon, where each part is worth up to 3 stars.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StarCountDisplay : ColoredNumberDisplay
{
    const int MaxStarsPerPart = 3;
    const int GoldStarWorth = 4;

    public int StarCount { get; private set; }
    public int StarTotal { get; private set; }

    public void Populate(int[] stars)
    {
        bool bAllPerfectScores = stars.All(x => x >= MaxStarsPerPart);
        // Gold needs every part at 3 or more and at least one at 4. Then only parts at 4 count, 3
        // each, so {4,3,4} shows 6/9 in gold. Otherwise {4,2} gives 3+2 = 5/6.
        bool bTower = bAllPerfectScores && stars.Any(x => x == GoldStarWorth);

        StarCount = bTower
            ? stars.Sum(x => (x == GoldStarWorth) ? MaxStarsPerPart : 0)
            : stars.Sum(x => Mathf.Min(x, MaxStarsPerPart));

        StarTotal = stars.Length * MaxStarsPerPart;

        Text.text = string.Format("{0}/{1}", StarCount, StarTotal);

        if (bTower)
        {
            Icon.color = Palette.Medal.Gold;
        }
        else
        {
            Icon.color = StarCount > 0 ? defaultColor : ColoredNumberDisplay.ZeroColor;
        }

        // The text always takes the icon's color.
        Text.color = Icon.color;
    }
}
