/*
 * Sends mission analytics events through Analytics.LogEvent. Start and finish events are each
 * logged twice, with the mission id under different keys and the last two flags swapped. The skill
 * test suggestion is logged once with both flags set.
 */
using System.Collections.Generic;

public static class MissionAnalyticsUtil {
    
    public static void MissionStarted(Mission mission) {
        // This first call keys the id as "id" with flags false, true. The next call keys it as
        // "mission_id" with flags true, false.
        Analytics.LogEvent("Mission Started", "Game", string.Empty, new Dictionary<string, string> { {"name", mission.Title}, {"id", mission.Id}, { "Mission Started Skill Test", mission.IsSkillTest.ToString() } }, false, true);
        Analytics.LogEvent("Mission Started", "Game", string.Empty, new Dictionary<string, string> { {"name", mission.Title}, {"mission_id", mission.Id}, { "Mission Started Skill Test", mission.IsSkillTest.ToString() } }, true, false);
    }

    public static void MissionFinished(Mission mission) {
        Analytics.LogEvent("Mission Finished", "Game", string.Empty, new Dictionary<string, string> { {"name", mission.Title}, {"id", mission.Id}, { "Mission Finished Skill Test", mission.IsSkillTest.ToString() } }, false, true);
        Analytics.LogEvent("Mission Finished", "Game", string.Empty, new Dictionary<string, string> { {"name", mission.Title}, {"mission_id", mission.Id}, { "Mission Finished Skill Test", mission.IsSkillTest.ToString() } }, true, false);
    }

    /// <summary>
    /// choice is sent as bool.ToString, so the response value is "True" or "False".
    /// </summary>
    public static void SkillTestSuggested(Mission lockedMission, Mission skillTest, bool choice) {
        Analytics.LogEvent(
            "Skill Test Suggested",
            "Game",
            string.Empty,
            new Dictionary<string, string> {
                { "Skill Test Suggested Locked Mission Name", lockedMission.Title },
                { "Skill Test Suggested Locked Mission Id", lockedMission.Id },
                { "Skill Test Suggested Skill Test Name", skillTest.Title },
                { "Skill Test Suggested Skill Test Id", skillTest.Id },
                { "Skill Test Suggested User Response", choice.ToString() }
            },
            true,
            true
        );
    }
}
