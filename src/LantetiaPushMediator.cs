/*
 * Mediates push-notification permission on mobile, with ArePushEnabled mirroring the device
 * setting: it is seeded when the class is first used and refreshed each time the app regains
 * focus. A request first checks the platform, whether pushes are already granted, and trigger
 * rules. It then shows a mediation popup, waits TimeBeforeMediation and shows the OS dialog only
 * if the user confirmed. TogglePushNotifications skips mediation and asks the OS directly for the
 * opposite of the current state. On iOS, trigger times are recorded for frequency capping whenever
 * enabling is sought.
 */
using System;
using UnityEngine;
using UniRx;

public static class LantetiaPushMediator
{
    public const string GcmProjectNumber = "YOUR_GCM_PROJECT_NUMBER";

    static LantetiaPushMediator()
    {
        Observable.EveryApplicationFocus().Subscribe(focused => { if (focused) ArePushEnabled.Value = ArePushEnabledOnDevice; });

        ArePushEnabled = new BoolReactiveProperty(ArePushEnabledOnDevice);
    }

    public static UniRx.BoolReactiveProperty ArePushEnabled {get; private set;}

    public static bool ArePushEnabledOnDevice
    {
        get
        {
            return NativePushPermissions.AndroidActivityInstance.CallStatic<bool>("areNotificationsEnabled");
        }
    }

    public static readonly TimeSpan TimeBeforeMediation = TimeSpan.FromSeconds(0.25f);

    public static IObservable<bool> RequestPushPermissionIfNecessary(PermissionRequestTrigger whyAsking, TriggerSource source = TriggerSource.Any, bool isIgnoringFrequency = false)
    {
        // Frequency rules are bypassed when isIgnoringFrequency is set, and side effects run only
        // when the chain ends with true.
        return PlatformDefines.Mobile && (isIgnoringFrequency || IsTriggerRelevant(whyAsking, source))
            ? OpenAccessThenOsRequestPopup(whyAsking, source, isIgnoringFrequency).Do(opened => { if (opened) StartSideEffects(whyAsking, source); })
            : Observable.Return(false);
    }

    public static IObservable<bool> OpenAccessThenOsRequestPopup(PermissionRequestTrigger whyAsking, TriggerSource source = TriggerSource.Any, bool isIgnoringFrequency = false)
    {
        if(!PlatformDefines.Mobile) return Observable.Return(false);

        // Returns early without any popup when pushes are already on (yielding true), or when
        // frequency is respected and HasReasonToAsk says no (yielding false).
        if(ArePushEnabled.Value || !isIgnoringFrequency && !HasReasonToAsk(whyAsking, source))
            return Observable.Return(ArePushEnabled.Value);

        return NativePushPermissions.ShowMediationPopup(whyAsking, source).Do(OnMediationOpened).Delay(TimeBeforeMediation).ContinueWith(ShowOsDialogIfConfirmed);
    }

    public static void TogglePushNotifications()
    {
        if(!PlatformDefines.Mobile) return;

        bool wantingEnabled = !ArePushEnabled.Value;

        WriteTriggerTimeForFreqCapping(wantingEnabled);

        // ShowOsPopup runs here, before the iOS check below, so it may already have cleared
        // IsFirstTimePushToggling when the device matches the wanted state; Take(1) keeps only the
        // first result.
        var requestPopup = ShowOsPopup(wantingEnabled).Take(1);
        if(wantingEnabled)
        {
            // Only on iOS, while the first-toggle flag is still set, does the popup run without
            // the delay and the ArePushEnabled refresh.
            if(!PlatformDefines.IOS || !AppSettings.IsFirstTimePushToggling)
                requestPopup = requestPopup.DelaySubscription(TimeBeforeMediation).DoOnSubscribe(OnOsPopupOpened);

            AppSettings.IsFirstTimePushToggling = true;
        }

        requestPopup.Subscribe();
    }

    public static bool HasReasonToAsk(PermissionRequestTrigger whyAsking, TriggerSource source)
    {
        if(!PlatformDefines.Mobile || !NativePushPermissions.CanShowPermissionPopup)
            return false;

        // This trigger is accepted only from the welcome-back screen at lesson index 1; other
        // triggers pass once the platform checks do.
        if(whyAsking == PermissionRequestTrigger.SecondLessonConsent)
            return source == TriggerSource.WelcomeBackScreen && GameManager.Instance.adsManager.CurrentLessonIndex == 1;

        return true;
    }

    static bool IsTriggerRelevant(PermissionRequestTrigger whyAsking, TriggerSource source)
    {
        // Free playtime reminders need the lesson_reminder flag and a non-premium subscription;
        // when they come from a premium ad, they also need the weekly plan disabled and the next
        // lesson still in the future.
        if(whyAsking == PermissionRequestTrigger.FreePlaytimeReminder)
            return FeatureFlagManager.IsEnabled("lesson_reminder") && !SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.IsPremium() && (source != TriggerSource.PremiumAd || (RemoteConfig.WeeklyPlan.IsDisabled && DateTime.UtcNow < GameManager.Instance.NextLessonAvailableUTC));

        return true;
    }

    static IObservable<bool> ShowOsPopup(bool enable)
    {
        if(enable != ArePushEnabledOnDevice)
            return NativePushPermissions.ShowOsPushPermissionRequest(enable);

        AppSettings.IsFirstTimePushToggling = false;
        return Observable.Return(ArePushEnabledOnDevice);
    }

    static void StartSideEffects(PermissionRequestTrigger whyAsking, TriggerSource source)
    {
        switch (whyAsking)
        {
            case PermissionRequestTrigger.FreePlaytimeReminder:
                PushAnalytics.OnFreeLessonReminderScheduled(GameManager.Instance.NextLessonAvailableUTC);
                break;
            case PermissionRequestTrigger.InstrumentReminder:
                GoogleAnalyticsUtil.SetInstrumentReminder();
                break;
        }
    }

    static void WriteTriggerTimeForFreqCapping(bool wantingEnabled)
    {
        if(wantingEnabled && PlatformDefines.IOS) PermissionRequest.RecordTriggerTime();
    }

    static void OnMediationOpened(bool atMicro)
    {
        if(atMicro) WriteTriggerTimeForFreqCapping(true);
    }

    static IObservable<bool> ShowOsDialogIfConfirmed(bool atMicro)
    {
        ArePushEnabled.Value = ArePushEnabledOnDevice;
        return atMicro ? ShowOsPopup(true) : Observable.Return(false);
    }

    static void OnOsPopupOpened()
    {
        ArePushEnabled.Value = ArePushEnabledOnDevice;
    }
}
