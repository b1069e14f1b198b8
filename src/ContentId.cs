/// <summary>
/// The pieces of content whose showing and hiding ContentTracking reports. Written from its callers.
/// </summary>
public enum ContentId
{
    DailyGoalReached
}
