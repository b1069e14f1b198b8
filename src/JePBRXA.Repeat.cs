using System;
using UniRx;
using UnityEngine;

/// <summary>
/// The device side of the push-notification permission (PushNotificationsManager's): the Android
/// activity that answers whether notifications are on, the game's own permission prompt (at most
/// two within seven days), and the popup that sends the player to the device settings to switch
/// notifications on or off.
/// </summary>
public static class JePBRXA
{
    private const int MaxPromptsPerPeriod = 2;
    private const string PromptCountKey = "PushPermissionAskedCount";
    private const string LastPromptTimeKey = "LastPushPermissionTime";

    private static readonly TimeSpan PromptCooldown = TimeSpan.FromDays(7);

    private static AndroidJavaClass androidActivity;

    /// <summary>The Unity player's Java class, whose static calls reach the game's activity; made once.</summary>
    public static AndroidJavaClass AndroidActivityInstance
    {
        get
        {
            if (androidActivity == null)
            {
                androidActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }
            return androidActivity;
        }
    }

    /// <summary>True while fewer than two prompts were shown, or seven days after the last one.</summary>
    public static bool CanShowPermissionPopup
    {
        get { return PlayerPrefs.GetInt(PromptCountKey, 0) < MaxPromptsPerPeriod || DateTime.Now - LastPromptTime >= PromptCooldown; }
    }

    private static DateTime LastPromptTime
    {
        get
        {
            DateTime time;
            return DateTime.TryParse(PlayerPrefs.GetString(LastPromptTimeKey, string.Empty), out time) ? time : DateTime.MinValue;
        }
    }

    /// <summary>
    /// Shows the game's prompt for the reason and answers whether the player agreed; a prompt
    /// counts when it is shown, answered or not.
    /// </summary>
    public static IObservable<bool> ShowPermissionPopup(PKICHAA reason, JcZQHMf context)
    {
        CountPrompt();
        return GenericChoicePopup.ShowAsObservable(GetTitle(reason), GetMessage(reason), new[] { GetConfirmLabel(reason), "No thanks" }, true)
            .Select(choice => choice.HasValue && choice.Value == 0);
    }

    /// <summary>
    /// Asks the player to switch notifications on (or off) in the device settings and opens them
    /// when the player agrees; false at once where the settings can't be opened.
    /// </summary>
    public static IObservable<bool> ShowSettingsPopup(bool enable)
    {
        if (!NativeAppSettings.CanOpenApplicationSettings && !PlatformDefines.Android)
        {
            return Observable.Return(false);
        }

        return GenericChoicePopup.ShowAsObservable(enable ? "Enable notifications" : "Disable notifications", enable
            ? "To receive notifications please enable them from your device settings."
            : "To stop receiving notifications please disable them from your device settings.", new[] { "Take me there", "Cancel" }, false)
            .Select(choice => choice.HasValue && choice.Value == 0)
            .Do(confirmed =>
            {
                if (!confirmed)
                {
                    return;
                }
                if (PlatformDefines.IOS)
                {
                    NativeAppSettings.OpenApplicationSettings();
                }
                else
                {
                    AndroidActivityInstance.CallStatic("openSettings");
                }
            });
    }

    /// <summary>Counts a prompt; once the allowance is used up, the next period starts with this one.</summary>
    private static void CountPrompt()
    {
        if (!CanShowPermissionPopup)
        {
            return;
        }
        int count = PlayerPrefs.GetInt(PromptCountKey, 0);
        if (count >= MaxPromptsPerPeriod)
        {
            PlayerPrefs.SetInt(PromptCountKey, 1);
            PlayerPrefs.SetString(LastPromptTimeKey, DateTime.Now.ToString());
        }
        else
        {
            PlayerPrefs.SetInt(PromptCountKey, count + 1);
        }
    }

    private static string GetTitle(PKICHAA reason)
    {
        switch (reason)
        {
            case PKICHAA.FreePlaytimeReminder:
                return "Never miss a free lesson!";
            case PKICHAA.EduNotifications:
                return "Don't miss any homework!";
            default:
                return "Notifications";
        }
    }

    private static string GetMessage(PKICHAA reason)
    {
        switch (reason)
        {
            case PKICHAA.FreePlaytimeReminder:
                return "Allow push notifications to receive reminders about your next free playtime.";
            case PKICHAA.EduNotifications:
                return "Allow push notifications to stay in touch with your teacher, track your homework, and more.";
            default:
                return "Allow notifications to get lesson reminders, updates about friends activity, new content and more.";
        }
    }

    private static string GetConfirmLabel(PKICHAA reason)
    {
        return reason == PKICHAA.FreePlaytimeReminder ? "Remind me" : "Okay";
    }
}
