/*
 * Asks the user for push-notification permission through a two-choice popup and reports the answer
 * to analytics. The number of prompts is stored in PlayerDataStorage and limited per period. A
 * second popup can send the user to the device's app settings to turn notifications on or off.
 * Extension methods supply the title, message, confirm label and analytics names used by both
 * popups and by analytics.
 */
using System;
using UniRx;
using UnityEngine;

public static partial class PushPermissionSourceExtensions
{
    /// <summary>
    /// The four named sources get readable names; any other source falls back to its enum name.
    /// </summary>
    public static string ToAnalyticsName(this PushPermissionSource source)
    {
        switch (source)
        {
            case PushPermissionSource.TeacherInvite:
                return "Teacher Invite";

            case PushPermissionSource.InstrumentSelection:
                return "Instrument Selection";

            case PushPermissionSource.PremiumAd:
                return "Premium Ad";

            case PushPermissionSource.WelcomeBackScreen:
                return "Welcome Back Screen";

            default:
                return source.ToString();
        }
    }
}

public static class PushNotificationPermissionPopup
{
    private const int MaxPromptsPerPeriod = 2;
    private const string PrefsKeyPrefix = "NotificationPopups_";

    private static AndroidJavaObject androidActivity;

    private static readonly TimeSpan PromptCooldown = TimeSpan.FromDays(7);

    public static bool CanShowPermissionPopup
    {
        // True when seven days have passed since LastPushPermissionTime or fewer than two prompts
        // are counted. With a count of 2 and the last stamp three days old it is false; after
        // eight days it is true again.
        get { return DateTime.Now - PlayerDataStorage.LastPushPermissionTime >= PromptCooldown || PlayerDataStorage.PushPermissionCount < MaxPromptsPerPeriod; }
    }

    public static AndroidJavaObject AndroidActivityInstance
    {
        get
        {
            // The current activity is fetched once and cached. Only the UnityPlayer class handle
            // is disposed after use.
            if (androidActivity == null)
            {
                using (var androidUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    androidActivity = androidUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
            }

            return androidActivity;
        }
    }

    private static int PermissionCount
    {
        get { return PlayerDataStorage.PushPermissionCount; }
        set
        {
            // Writes are dropped while the cooldown blocks prompts, so the stored count cannot
            // grow past the limit inside a period.
            if (!CanShowPermissionPopup)
            {
                return;
            }

            // Reached only after the cooldown has passed. It starts a new period with a count of 1
            // and a fresh timestamp. For example, counts go 0, 1, 2, and a write eight days later
            // resets to 1.
            if (PlayerDataStorage.PushPermissionCount >= MaxPromptsPerPeriod)
            {
                PlayerDataStorage.PushPermissionCount = 1;
                PlayerDataStorage.LastPushPermissionTime = DateTime.Now;
            }
            else
            {
                PlayerDataStorage.PushPermissionCount = value;
            }
        }
    }

    public static IObservable<bool> ShowPermissionPopup(PushPermissionType type, PushPermissionSource source)
    {
        // The increment goes through the setter's period rules. The popup below is built whether
        // or not the setter accepted the change.
        PermissionCount++;

        return GenericChoicePopup.ShowAsObservable(type.GetTitle(), type.GetMessage(), new[] {type.GetConfirmLabel(), "No thanks"}, true).Select(choice =>
        {
            // A null choice is treated as a refusal and sends no analytics event. Index 0 is the
            // confirm label, so only that counts as approval.
            if (choice.HasValue)
            {
                var approved = choice.Value == 0;
                AnalyticsManager.SendPushPermissionEvent(source, approved);
                return approved;
            }

            return false;
        });
    }

    public static IObservable<bool> ShowSettingsPopup(bool enable)
    {
        // Returns false at once when the settings screen cannot be opened natively and the app is
        // not on Android.
        if (!NativeAppSettings.CanOpenApplicationSettings && !PlatformDefines.Android)
        {
            return Observable.Return(false);
        }

        // The button text is mapped to a confirmed flag. Do then opens the settings as a side
        // effect while the bool still flows on to the subscriber.
        return GenericChoicePopup.ShowAsObservable(enable ? "Enable notifications" : "Disable notifications", enable
            ? "To receive notifications please enable them from your device settings."
            : "To stop receiving notifications please disable them from your device settings.", new[] {"Take me there", "Cancel"}, false).Select(IsConfirmed).Do(OpenSettingsIfConfirmed);
    }

    private static bool IsConfirmed(int? choice)
    {
        return choice.HasValue && choice.Value == 0;
    }

    private static void OpenSettingsIfConfirmed(bool confirmed)
    {
        if (confirmed)
        {
            // iOS goes through NativeAppSettings. All other platforms call the Java method
            // "openSettings" on the cached Unity activity.
            if (PlatformDefines.IOS)
            {
                NativeAppSettings.OpenApplicationSettings();
            }
            else
            {
                AndroidActivityInstance.Call("openSettings");
            }
        }
    }
}

public static class PushPermissionTypeExtensions
{
    /// <summary>
    /// DailyLoginChallengeReminder has no case here, so it gets the generic "Notifications" title
    /// even though GetMessage has its own text for it.
    /// </summary>
    public static string GetTitle(this PushPermissionType type)
    {
        switch (type)
        {
            case PushPermissionType.FreePlaytimeReminder:
                return "Never miss a free lesson!";
            case PushPermissionType.DailyLessonReminder:
                return "Never miss your personalized lesson!";
            case PushPermissionType.EduNotifications:
                return "Don't miss any homework!";
            default:
                return "Notifications";
        }
    }

    public static string GetMessage(this PushPermissionType type)
    {
        switch (type)
        {
            case PushPermissionType.FreePlaytimeReminder:
                return "Allow push notifications to receive reminders about your next free playtime.";
            case PushPermissionType.DailyLessonReminder:
                return "Allow push notifications to receive reminders about your next personalized lesson.";
            case PushPermissionType.EduNotifications:
                return "Allow push notifications to stay in touch with your teacher, track your homework, and more.";
            case PushPermissionType.DailyLoginChallengeReminder:
                return "Would you like to be reminded when the next daily challenge is available for you?";
            default:
                return "Allow notifications to get lesson reminders, updates about friends activity, new content and more.";
        }
    }

    /// <summary>
    /// The three reminder types share "Remind me"; every other type confirms with "Okay".
    /// </summary>
    public static string GetConfirmLabel(this PushPermissionType type)
    {
        switch (type)
        {
            case PushPermissionType.FreePlaytimeReminder:
            case PushPermissionType.DailyLessonReminder:
            case PushPermissionType.DailyLoginChallengeReminder:
                return "Remind me";
            default:
                return "Okay";
        }
    }

    /// <summary>
    /// DailyLoginChallengeReminder has no case here and reports as "Default Push Permission".
    /// </summary>
    public static string ToAnalyticsName(this PushPermissionType type)
    {
        switch (type)
        {
            case PushPermissionType.FreePlaytimeReminder:
                return "Free Playtime Reminder";

            case PushPermissionType.DailyLessonReminder:
                return "Daily Lesson Reminder";

            case PushPermissionType.EduNotifications:
                return "Edu Notifications";

            default:
                return "Default Push Permission";
        }
    }
}
