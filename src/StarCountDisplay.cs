/*
 * Shows a star tally as earned/possible and colors icon and text to match: each section's score
 * counts at most three stars, and a perfect run (every section at least three) that includes a
 * section worth four turns the display gold.
 */
using System;
using System.Linq;
using UnityEngine;

public class StarCountDisplay : ColoredNumberDisplay {

    private const int MaxStarsPerPart = 3;
    private const int GoldStarWorth = 4;

    public int StarCount { get; private set; }

    public int StarTotal { get; private set; }

    public void Populate(int[] stars) {
        var perfectScore = stars.All(scorePerSection => scorePerSection >= MaxStarsPerPart);
        var goldStarMedal = perfectScore && stars.Any(score => score == GoldStarWorth);

        // E.g. [2,5,3] is not perfect, so it sums 2+3+3 = 8 and shows 8/9; [4,4,4] is gold and
        // sums 3+3+3 = 9, showing 9/9.
        StarCount = goldStarMedal
            ? stars.Sum(score => score == GoldStarWorth ? MaxStarsPerPart : 0)
            : stars.Sum(score => Math.Min(score, MaxStarsPerPart));
        // Number of sections multiplied by number of stars possible per section:
        StarTotal = stars.Length * MaxStarsPerPart;
        Text.text = string.Format("{0}/{1}", StarCount, StarTotal);

        if(goldStarMedal) {
            Icon.color = Colors.Badges.Gold;
        } else {
            // Without gold, a zero count uses the shared zero color and any other count the
            // default color.
            Icon.color = StarCount > 0 ? defaultColor : ColoredNumberDisplay.ZeroColor;
        }

        Text.color = Icon.color;
    }
}
