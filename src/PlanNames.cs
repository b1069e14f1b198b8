using System.Text.RegularExpressions;

/// <summary>
/// The names of the "learn a phrase" plans shown to the player, from the plan's product id: an id with a
/// streak (e.g. "…_streak_7") names the days in a row the plan aims at.
/// </summary>
public static class PlanNames
{
    public static bool StreaksEnabled(string productId)
    {
        return !string.IsNullOrEmpty(productId) && productId.ToLowerInvariant().Contains("streak");
    }

    /// <summary>The number in the product id (the target streak), 0 when it has none.</summary>
    public static int GetTargetStreak(string productId)
    {
        Match match = Regex.Match(productId ?? string.Empty, "[0-9]+");
        return match.Success ? int.Parse(match.Value) : 0;
    }

    public static string GetLearnAPhraseDayPlanName(int targetStreak)
    {
        return string.Format("Learn a phrase a day ({0} days in a row)", targetStreak);
    }

    public static string GetLearnAPhrasePlanName(int targetStreak)
    {
        return string.Format("Learn a phrase ({0} phrases)", targetStreak);
    }
}
