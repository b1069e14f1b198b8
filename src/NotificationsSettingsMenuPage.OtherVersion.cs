/*
 * Settings page that mirrors push state and per-topic notification tags into switches and writes
 * switch changes back. Awake picks which rows exist for the platform and profile. Populate then
 * wires the push switch to native observables and fills each topic switch from its tag without
 * raising change events. FadeNotificationRows dims the topic rows while push is off, and
 * OnNotificationTypeToggled rebuilds the whole tag set from the switches.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsSettingsMenuPage : TopMenuPage<NotificationsSettingsMenuPage>
{
	public Switch PushSwitch;

	public Switch WeeklyChallengeSwitch;

	public Switch SocialSwitch;

	public Switch ContentSwitch;

	public Switch LessonReminderSwitch;

	public Switch StudentActivitySwitch;

	public Switch StudentAssignmentsSwitch;

	public CanvasGroup PushRow;

	public CanvasGroup[] FadeIfPushDisabled;

	public LayoutElement[] PushItems;

	public GameObject LessonReminderSetting;

	protected override void Awake()
	{
		base.Awake();
		LayoutElement[] pushItems = PushItems;
		foreach (LayoutElement layoutElement in pushItems)
		{
			// Push rows are shown only on mobile builds and are deactivated elsewhere.
			layoutElement.gameObject.SetActive(PlatformDefines.Mobile);
		}
		LessonReminderSetting.SetActive(PlatformDefines.Mobile && !SingletonBehaviour<ProfileManager>.Instance.Current.IsTeacher());
		// Populated after the rows are shown, so the lesson reminder switch is read from its tag.
		Populate(false);
	}

	protected override void Open()
	{
		base.Open();
		PNetworkAnalyticsManager.OnSettingsHistoryView("Notifications");
	}

	public void Populate(bool animated)
	{
		// Unity's overloaded equality makes this true for a destroyed component, so a late call on
		// a torn-down page does nothing.
		if (this == null)
		{
			return;
		}
		// DistinctUntilChanged passes only changes, and SetValueSilent updates the switch without
		// firing OnValueChanged, so this does not loop into TogglePushNotifications below; AddTo
		// ties each subscription to this component.
		NativeInterop.ArePushFullyEnabledOrBeingEnabledOnProvider.DistinctUntilChanged().Subscribe(delegate(bool enabled)
		{
			PushSwitch.SetValueSilent(enabled, false);
		}).AddTo(this);
		PushSwitch.OnValueChanged.AsObservable().Subscribe(delegate
		{
			NativeInterop.TogglePushNotifications();
		}).AddTo(this);
		// While the provider is switching, the push row stops taking taps, so a second toggle
		// cannot start mid-change.
		NativeInterop.IsProviderBeingToggled.Subscribe(delegate(bool providerBeingToggled)
		{
			PushRow.blocksRaycasts = !providerBeingToggled;
		}).AddTo(this);
		WeeklyChallengeSwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("wc"), true);
		SocialSwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("social"), true);
		ContentSwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("content"), true);
		if (LessonReminderSwitch.isActiveAndEnabled)
		{
			LessonReminderSwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("lesson_reminder"), true);
		}
		if (SingletonBehaviour<TeacherProfileManager>.Instance.IsTeacher)
		{
			StudentActivitySwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("student_activity"), true);
			StudentAssignmentsSwitch.SetValueSilent(NativeNotificationsManager.IsTagEnabled("student_assignments"), true);
		}
		else
		{
			// Non-teachers lose both student rows because each switch's parent object is hidden.
			StudentActivitySwitch.transform.parent.gameObject.SetActive(false);
			StudentAssignmentsSwitch.transform.parent.gameObject.SetActive(false);
		}
		FadeNotificationRows(PushSwitch.Value, animated);
	}

	private void FadeNotificationRows(bool pushEnabled, bool animated)
	{
		CanvasGroup[] fadeIfPushDisabled = FadeIfPushDisabled;
		foreach (CanvasGroup canvasGroup in fadeIfPushDisabled)
		{
			canvasGroup.blocksRaycasts = !pushEnabled;
			// With push off each group gets alpha 0.75 and blocks raycasts; with push on it gets
			// alpha 0 and lets raycasts through.
			float num = ((!pushEnabled) ? 0.75f : 0f);
			if (animated)
			{
				FadeAnimations.DOFade(canvasGroup, num, 10f);
			}
			else
			{
				canvasGroup.alpha = num;
			}
		}
	}

	public void OnNotificationTypeToggled()
	{
		// Collects the tag of each switch that is on; a switch that is off adds nothing.
		HashSet<string> excludedTags = new HashSet<string>();
		Action<Switch, string> action = delegate(Switch notificationTypeSwitch, string tag)
		{
			if (notificationTypeSwitch.Value)
			{
				excludedTags.Add(tag);
			}
		};
		action(WeeklyChallengeSwitch, "wc");
		action(SocialSwitch, "social");
		action(ContentSwitch, "content");
		// The lesson reminder tag is read only when its switch is active, as in Populate.
		if (LessonReminderSwitch.isActiveAndEnabled)
		{
			action(LessonReminderSwitch, "lesson_reminder");
		}
		if (SingletonBehaviour<TeacherProfileManager>.Instance.IsTeacher)
		{
			action(StudentActivitySwitch, "student_activity");
			action(StudentAssignmentsSwitch, "student_assignments");
		}
		else
		{
			// Non-teachers always get student_assignments and never student_activity. With every
			// shown topic on, a non-teacher sends wc, social, content and student_assignments,
			// plus lesson_reminder when that row is shown.
			excludedTags.Add("student_assignments");
		}
		NativeNotificationsManager.SetNotificationTags(excludedTags);
	}
}
