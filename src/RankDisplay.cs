/*
 * Shows a rank as a number with an ordinal suffix, blank when the rank is not positive, and passes
 * the rank and player count on to a badge.
 */
using UnityEngine.UI;

public class RankDisplay : ColoredNumberDisplay
{
    public LeaderboardTopBadge BadgeRank;

    private int totalPlayers;

    protected override void UpdateValue()
    {
        base.UpdateValue();
        Text.text = Value > 0 ? Value + StringFormatter.GetOrdinalSuffix(Value) : string.Empty;
        BadgeRank.SetRank(Value, totalPlayers);
    }

    public void SetRank(int rank, int numPlayers)
    {
        totalPlayers = numPlayers;
        Value = rank;
    }
}
