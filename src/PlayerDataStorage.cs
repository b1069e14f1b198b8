using System;
using UnityEngine;

/// <summary>
/// What the game keeps of the player on the device between sessions (PlayerPrefs): how many push-permission
/// prompts were shown in the current period and when the period began (PushNotificationPermissionPopup
/// allows two prompts a period; a request noted by PermissionRequest counts under the same time).
/// </summary>
public static class PlayerDataStorage
{
    private const string PushPermissionCountKey = "PushPermissionAskedCount";
    private const string LastPushPermissionTimeKey = "LastPushPermissionTime";

    public static int PushPermissionCount
    {
        get { return PlayerPrefs.GetInt(PushPermissionCountKey, 0); }
        set { PlayerPrefs.SetInt(PushPermissionCountKey, value); }
    }

    /// <summary>DateTime.MinValue when none was kept.</summary>
    public static DateTime LastPushPermissionTime
    {
        get
        {
            DateTime time;
            return DateTime.TryParse(PlayerPrefs.GetString(LastPushPermissionTimeKey, string.Empty), out time) ? time : DateTime.MinValue;
        }
        set { PlayerPrefs.SetString(LastPushPermissionTimeKey, value.ToString("o")); }
    }
}
