/// <summary>
/// A state value the analytics keep about the player between events (AnalyticsManager.Update):
/// the stars of the last finished mini-game.
/// </summary>
public enum AnalyticsStateParameter
{
    Stars,
}
