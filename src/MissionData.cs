using System.Collections.Generic;

/// <summary>
/// Mission data related bookkeeping and telemetry functions
/// </summary>
public static class MissionData {
    /// <summary>
    /// log event when mission is started
    /// </summary>
    /// <param name="mission"> Mission </param>
    public static void LogMissionStarted(Mission mission)
    {
        // Each event is sent twice, with different flags and with "id" versus "mission_id" as the
        // key. Keep both calls in step when adding properties. The mission must not be null.
        Analytics.TrackEvent("Mission Started", new Dictionary<string, object>
            {
                {"name", mission.Title},
                {"id", mission.Id},
                {"Mission Started Skill Test", mission.IsSkillTest}
            }, false);

        Analytics.TrackEvent("Mission Started", new Dictionary<string, object>
            {
                {"name", mission.Title},
                {"mission_id", mission.Id},
                {"Mission Started Skill Test", mission.IsSkillTest}
            }, true, false);
    }

    /// <summary>
    /// log event when mission is finished
    /// </summary>
    /// <param name="mission"> Mission </param>
    public static void LogMissionFinished(Mission mission)
    {
        // Same pair of calls as for a started mission. Keep the keys and flags matching.
        Analytics.TrackEvent("Mission Finished", new Dictionary<string, object>
            {
                {"name", mission.Title},
                {"id", mission.Id},
                {"Mission Finished Skill Test", mission.IsSkillTest}
            }, false);

        Analytics.TrackEvent("Mission Finished", new Dictionary<string, object>
            {
                {"name", mission.Title},
                {"mission_id", mission.Id},
                {"Mission Finished Skill Test", mission.IsSkillTest}
            }, true, false);
    }

    /// <summary>
    /// Logs event when user uses a suggestion to start skill test for locked mission
    /// </summary>
    public static void LogSkillTestSuggested(Mission lockedMission, Mission skillTest, bool accepted)
    {
        // "User Response" is true only when "Yes" was chosen.
        var eventProperties = new Dictionary<string, object>
        {
            {"Skill Test Suggested Locked Mission Name", lockedMission.Title},
            {"Skill Test Suggested Locked Mission Id", lockedMission.Id},
            {"Skill Test Suggested Skill Test Name", skillTest.Title},
            {"Skill Test Suggested Skill Test Id", skillTest.Id},
            {"Skill Test Suggested User Response", accepted}
        };

        // Sent once, using the overload without the extra flags.
        Analytics.TrackEvent("Skill Test Suggested", eventProperties);
    }
}
