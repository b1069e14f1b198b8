using System;
using UnityEngine;

/// <summary>
/// The record of the push permission requests (LantetiaPushMediator calls it as well):
/// RecordTriggerTime notes the time a request was made, the time
/// PushNotificationPermissionPopup's frequency cap counts its seven days from
/// (PlayerDataStorage.LastPushPermissionTime).
/// </summary>
public static class PermissionRequest
{
    private const string LastPromptTimeKey = "LastPushPermissionTime";

    public static void RecordTriggerTime()
    {
        PlayerPrefs.SetString(LastPromptTimeKey, DateTime.Now.ToString());
    }
}
