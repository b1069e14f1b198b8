using UnityEngine;

/// <summary>
/// The mission the player last opened (focused or clicked), kept between sessions so the syllabus pages
/// can open at it again.
/// </summary>
public static class MissionNavigation
{
    private const string LastMissionClickedKey = "lastMissionClicked";

    /// <summary>The id of the mission last opened; empty when none was.</summary>
    public static string LastMissionClicked
    {
        get { return PlayerPrefs.GetString(LastMissionClickedKey, string.Empty); }
        set { PlayerPrefs.SetString(LastMissionClickedKey, value ?? string.Empty); }
    }
}
