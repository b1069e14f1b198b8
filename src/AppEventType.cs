/// <summary>
/// Events of the player's use of the app that are counted (e.g. how many times the daily goal was reached).
/// </summary>
public enum AppEventType
{
    DailyGoalReached
}
