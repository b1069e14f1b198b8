/*
 * Tracks whether the device allows push notifications and runs the flows that ask for that
 * permission. ArePushEnabled mirrors the native check and is refreshed on each focus gain and
 * after prompts and toggles. TryPromptPushNotifications applies reason-based gates.
 * PromptPushNotifications then shows the permission popup, waits TimeBeforeMediation and re-reads
 * the device; if the user accepted but the device still disagrees, it shows a settings popup.
 * TogglePushNotifications flips the wanted state and reaches the same settings popup through
 * EnablePushNotificationsIfNeeded.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;

public static class PushNotificationsManager
{
    public const string GcmProjectNumber = "YOUR_GCM_PROJECT_NUMBER";

    public static readonly TimeSpan TimeBeforeMediation = TimeSpan.FromSeconds(.25f);

    static PushNotificationsManager()
    {
        // Each regain of focus re-reads the device, so changes made in system settings while the
        // app was away reach subscribers.
        Observable.EveryApplicationFocus().Subscribe(OnApplicationFocused);
        
        ArePushEnabled = new BoolReactiveProperty(ArePushEnabledOnDevice);
    }
    
    /// <summary>
    /// Asked of the native activity on every read and never cached, so ArePushEnabled can lag
    /// behind it until the next refresh.
    /// </summary>
    public static bool ArePushEnabledOnDevice => PushNotificationPermissionPopup.AndroidActivityInstance.CallStatic<bool>("areNotificationsEnabled");

    public static BoolReactiveProperty ArePushEnabled { get; private set; }

    /// <summary>
    /// Opens the device's settings of the app, where its notifications are switched on or off
    /// (the settings page only opens on iOS).
    /// </summary>
    public static void OpenDeviceNotificationSettings()
    {
        NativeAppSettings.OpenApplicationSettings();
    }

    public static IObservable<bool> TryPromptPushNotifications(PushPermissionType reason, PushPermissionSource context = PushPermissionSource.Any, bool ignoreConstraints = false)
    {
        if (!PlatformDefines.Mobile)
        {
            return Observable.Return(false);
        }

        // ignoreConstraints skips both CanTryShowPrompt here and the popup gate in
        // PromptPushNotifications. Reason-specific analytics run only when the flow ends with
        // true.
        return ignoreConstraints || CanTryShowPrompt(reason, context)
            ? PromptPushNotifications(reason, context, ignoreConstraints).Do(didEnable =>
            {
                if (didEnable)
                {
                    OnPushEnabledForReason(reason, context);
                }
            })
            : Observable.Return(false);
    }

    public static IObservable<bool> PromptPushNotifications(PushPermissionType reason, PushPermissionSource context = PushPermissionSource.Any, bool ignoreConstraints = false)
    {
        if (!PlatformDefines.Mobile)
        {
            return Observable.Return(false);
        }

        if (ArePushEnabled.Value || (!ignoreConstraints && !CanPromptWhenPermissionPopupAppear(reason, context)))
        {
            // Return early if already enabled or I don't pass the necessary gates
            return Observable.Return(ArePushEnabled.Value);
        }

        // Accepting records the iOS trigger time at once. After the 0.25 second delay,
        // RefreshAndEnableIfAccepted re-reads the device and decides whether a settings popup
        // follows.
        return PushNotificationPermissionPopup.ShowPermissionPopup(reason, context).Do(OnPermissionPopupResult)
            .Delay(TimeBeforeMediation)
            .ContinueWith(RefreshAndEnableIfAccepted);
    }

    public static void TogglePushNotifications()
    {
        if (!PlatformDefines.Mobile)
        {
            return;
        }

        var shouldBeEnabled = !ArePushEnabled.Value;

        PrepareIOSPushIfEnabling(shouldBeEnabled);

        // This call runs eagerly. If the device already matches, it clears IsFirstTimePushToggling
        // before the check below reads the flag, so the delayed path is taken. Take(1) keeps only
        // the first answer.
        IObservable<bool> enablePushNotifications = EnablePushNotificationsIfNeeded(shouldBeEnabled).Take(1);

        if (shouldBeEnabled)
        {
            if (!PlatformDefines.IOS || !PrivarenSettings.IsFirstTimePushToggling)
            {
                // DoOnSubscribe wraps DelaySubscription, so ArePushEnabled is refreshed as soon as
                // this is subscribed, and the settings step starts 0.25 seconds later.
                enablePushNotifications = enablePushNotifications.DelaySubscription(TimeBeforeMediation)
                                                                 .DoOnSubscribe(RefreshPushEnabled);
            }

            PrivarenSettings.IsFirstTimePushToggling = true;
        }

        enablePushNotifications.Subscribe();
    }

    public static bool CanPromptWhenPermissionPopupAppear(PushPermissionType reason, PushPermissionSource context)
    {
        if (!PlatformDefines.Mobile || !PushNotificationPermissionPopup.CanShowPermissionPopup)
        {
            return false;
        }

        switch (reason)
        {
            case PushPermissionType.SecondLessonConsent:
                // The second-lesson consent popup is allowed only from the syllabus loading page,
                // and only while the ads manager's lesson index is 1.
                return context == PushPermissionSource.SyllabusLoadingMenuPage &&
                       AdLessonController.Instance.adsManager.CurrentLessonIndex == 1;

            default:
                return true;
        }
    }

    private static bool CanTryShowPrompt(PushPermissionType reason, PushPermissionSource context)
    {
        switch (reason)
        {
            case PushPermissionType.FreePlaytimeReminder:
                // Free-playtime reminders are blocked when lesson_reminder alerts are disallowed,
                // premium is active or the one-lesson pay-to-play flag is set. From the premium ad
                // they are also blocked once the next free lesson is already available.
                if (!NotificationsManager.ShouldAllowAlertForTopic("lesson_reminder") ||
                    SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.IsPremiumActive() ||
                    (bool)VariableDeclarations.Revenue.OneLessonPay2Play)
                {
                    return false;
                }

                switch (context)
                {
                    case PushPermissionSource.PremiumAd:
                        return DateTime.UtcNow < AdLessonController.Instance.NextLessonAvailableUTC;
                }

                return true;

            default:
                return true;
        }
    }

    private static IObservable<bool> EnablePushNotificationsIfNeeded(bool shouldBeEnabled)
    {
        if (shouldBeEnabled != ArePushEnabledOnDevice)
        {
            return PushNotificationPermissionPopup.ShowSettingsPopup(shouldBeEnabled);
        }

        // The device already matches the wanted state, so no settings popup is needed and the
        // first-time toggle flag is cleared.
        PrivarenSettings.IsFirstTimePushToggling = false;

        return Observable.Return(ArePushEnabledOnDevice);
    }

    private static void OnPushEnabledForReason(PushPermissionType reason, PushPermissionSource context)
    {
        switch (reason)
        {
            case PushPermissionType.FreePlaytimeReminder:
                PushAnalytics.OnFreeLessonReminderScheduled(AdLessonController.Instance.NextLessonAvailableUTC);
                break;
            case PushPermissionType.InstrumentReminder:
                GoogleAnalyticsUtil.SetInstrumentReminder();
                break;
        }
    }

    private static void PrepareIOSPushIfEnabling(bool isEnabling)
    {
        if (isEnabling && PlatformDefines.IOS)
        {
            PermissionRequest.RecordTriggerTime();
        }
    }

    private static void OnApplicationFocused(bool hasFocus)
    {
        if (hasFocus)
        {
            ArePushEnabled.Value = ArePushEnabledOnDevice;
        }
    }

    private static void OnPermissionPopupResult(bool isEnabling)
    {
        if (isEnabling)
        {
            PrepareIOSPushIfEnabling(true);
        }
    }

    private static IObservable<bool> RefreshAndEnableIfAccepted(bool enable)
    {
        ArePushEnabled.Value = ArePushEnabledOnDevice;

        // A declined popup ends with false even when the refresh above found push enabled.
        return enable ? EnablePushNotificationsIfNeeded(true) : Observable.Return(false);
    }

    private static void RefreshPushEnabled()
    {
        ArePushEnabled.Value = ArePushEnabledOnDevice;
    }
}
