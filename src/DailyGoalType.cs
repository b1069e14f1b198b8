/// <summary>
/// The kinds of daily goal a player has; the server path of a goal takes the lowercase name.
/// </summary>
public enum DailyGoalType
{
    Stars,
    Highscore
}
