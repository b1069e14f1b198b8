/*
 * Settings page that mirrors push notification topic preferences onto switches and sends the
 * chosen topic set to NotificationsManager. Awake fills it once: on mobile it shows the push rows
 * and ties the push switch to the device setting, then sets each topic switch silently from
 * ShouldAllowAlertForTopic. OnNotificationTypeToggled reads the switches back into a set of topic
 * strings and passes it to UpdateUserTopics. Teacher-only switches are hidden for other users, and
 * the lesson reminder switch is only read while it is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Zenject;

public class NotificationsSettingsMenuPage : TopMenuPage<NotificationsSettingsMenuPage>
{
    [Header("Push Notifications")]
    public Switch PushSwitch;
    public CanvasGroup PushRow;
    public CanvasGroup[] FadeIfPushDisabled;
    public LayoutElement[] PushItems;

    [Space(10)] // Header in Editor
    public Switch WeeklyChallengeSwitch;
    public Switch SocialSwitch;
    public Switch ContentSwitch;
    public Switch LessonReminderSwitch;
    public Switch StudentActivitySwitch;
    public Switch StudentAssignmentsSwitch;
    public GameObject LessonReminderSetting;

    /// <summary>
    /// Holds the single subscription to the device push state so Populate can dispose it before
    /// subscribing again.
    /// </summary>
    IDisposable pushSwitchAutoTogglingSubscription;

    NotificationsManager notificationsManager;

    [Inject]
    public void Initialize(NotificationsManager notificationsManager)
    {
        this.notificationsManager = notificationsManager;
    }

    protected override void Awake()
    {
        base.Awake();
        Populate();
    }

    protected override void Open() {
        base.Open();
        Analytics.LogPageView("Notifications");
    }

    void Populate()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // destroyed page returns here.
        if (this == null)
        {
            return;
        }

        //Display Push Rows
        foreach (var item in PushItems)
        {
            item.gameObject.SetActive(PlatformDefines.Mobile);
        }

        if (PlatformDefines.Mobile)
        {
            // Keep push switch UI in sync with the on-device setting
            PushSwitch.OnValueChanged.RemoveAllListeners();
            // A user toggle is reverted at once to the device's real state and the device settings
            // open instead, so push can't be changed in-app.
            PushSwitch.OnValueChanged.AddListener(delegate (bool ignored)
            {
                PushSwitch.SetValueSilent(PushNotificationsManager.ArePushEnabledOnDevice, true);
                PushNotificationsManager.OpenDeviceNotificationSettings();
            });

            // Dispose the old subscription first so repeated Populate calls never stack handlers;
            // AddTo ends it with this component.
            Disposable.SafeDispose(ref pushSwitchAutoTogglingSubscription);
            pushSwitchAutoTogglingSubscription = PushNotificationsManager.ArePushEnabled
                .DistinctUntilChanged()
                .Subscribe(arePushEnabled =>
                {
                    PushSwitch.SetValueSilent(arePushEnabled, false);

                    FadePushNotificationRows(arePushEnabled, false);
                })
                .AddTo(this);
        }

        // The lesson reminder row appears only on mobile and only when the current subscription
        // lacks full library access.
        LessonReminderSetting.SetActive(PlatformDefines.Mobile && !ProfileManager.Instance.Current.Subscription.ProvidesFullMusicLibraryAccess());

        WeeklyChallengeSwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("wc"), true);
        SocialSwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("social"), true);
        ContentSwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("content"), true);

        // isActiveAndEnabled is false when the row above was hidden, so the switch is then left
        // untouched.
        if (LessonReminderSwitch.isActiveAndEnabled)
        {
            LessonReminderSwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("lesson_reminder"), true);
        }

        if (StudentManager.IsTeacher)
        {
            StudentActivitySwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("student_activity"), true);
            StudentAssignmentsSwitch.SetValueSilent(NotificationsManager.ShouldAllowAlertForTopic("student_assignments"), true);
        }
        else
        {
            StudentActivitySwitch.transform.parent.gameObject.SetActive(false);
            StudentAssignmentsSwitch.transform.parent.gameObject.SetActive(false);
        }
    }

    void FadePushNotificationRows(bool arePushEnabled, bool animate)
    {
        foreach (var canvasGroup in FadeIfPushDisabled)
        {
            canvasGroup.blocksRaycasts = !arePushEnabled;

            // Each group is invisible and click-through while push is on; when push is off it
            // shows at 0.75 alpha and catches raycasts.
            var alpha = arePushEnabled ? 0f : 0.75f;

            if (animate)
            {
                // When animated the fade runs for 10 seconds.
                canvasGroup.DOFade(alpha, 10f);
            }
            else
            {
                canvasGroup.alpha = alpha;
            }
        }
    }

    public void OnNotificationTypeToggled()
    {
        HashSet<string> enabledTypes = new HashSet<string>();
        AddIfEnabled(enabledTypes, WeeklyChallengeSwitch, "wc");
        AddIfEnabled(enabledTypes, SocialSwitch, "social");
        AddIfEnabled(enabledTypes, ContentSwitch, "content");
        if (LessonReminderSwitch.isActiveAndEnabled)
        {
            AddIfEnabled(enabledTypes, LessonReminderSwitch, "lesson_reminder");
        }

        if (StudentManager.IsTeacher)
        {
            AddIfEnabled(enabledTypes, StudentActivitySwitch, "student_activity");
            AddIfEnabled(enabledTypes, StudentAssignmentsSwitch, "student_assignments");
        }
        else
        {
            // Non-teachers always keep the student_assignments topic, even though their switch is
            // hidden.
            enabledTypes.Add("student_assignments");
        }

        notificationsManager.UpdateUserTopics(enabledTypes);
    }

    void AddIfEnabled(HashSet<string> types, Switch s, string type)
    {
        // Adds the topic only when the switch is on; an off switch leaves the topic out of the set
        // sent to the manager.
        if (s.Value)
        {
            types.Add(type);
        }
    }
}
