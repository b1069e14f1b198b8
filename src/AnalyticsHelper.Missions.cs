using System.Collections.Generic;

/// <summary>
/// The mission part of AnalyticsHelper (apart, as it needs the syllabus classes).
/// </summary>
public static partial class AnalyticsHelper
{
    /// <summary>Tells analytics which mission the player opened (its id and title).</summary>
    public static void UpdateMission(Mission mission)
    {
        AnalyticsService.LogEvent("Mission Opened", "Missions", new Dictionary<string, object>
        {
            { "Mission Id", mission.Id },
            { "Mission Title", mission.Title }
        }, true, true);
    }
}
