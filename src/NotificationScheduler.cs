/*
 * Schedules local Pushwoosh notifications and handles asking the user for push permission. Every
 * scheduling call ends in ScheduleLocalNotification, which passes the delay in whole seconds and
 * any extra data as string pairs. Permission prompts are counted per profile in PlayerPrefs so
 * callers can check PermissionLimitExceeded, while reminder times sit in AppSettings with no
 * profile id. Initialize must run once to hook the toggle stream that sends users to device
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public static class NotificationScheduler
{
	private const int MaxPermissionPopups = 2;

	private const string PermissionPopupsKey = "NotificationPopups_";

	private const string RegistrationAttemptsKey = "RegistrationAttempts_";

	private const string NextLessonReminderKey = "NextLessonReminder_";

	private const string DailyLessonReminderKey = "DailyLessonReminder_";

	public static void Initialize()
	{
		// Throttle waits for a quarter second of quiet, so a burst of toggles yields only the last
		// value; the filter then keeps only switches to on while device push is still off.
		NotificationSettings.OnPushToggledByUser.Throttle(TimeSpan.FromSeconds(0.25)).Where(ShouldPromptForSettings).Subscribe(OnPushToggled);
	}

	public static int PermissionPopupCount
	{
		get
		{
			return PlayerPrefs.GetInt("NotificationPopups_" + ProfileManager.CurrentProfileId, 0);
		}
		private set
		{
			PlayerPrefs.SetInt("NotificationPopups_" + ProfileManager.CurrentProfileId, value);
		}
	}

	public static bool DailyLessonReminderScheduled
	{
		get
		{
			return DailyLessonReminderUTC > DateTime.UtcNow;
		}
	}

	public static DateTime NextLessonReminderUTC
	{
		get
		{
			return AppSettings.GetDateTime("NextLessonReminder_");
		}
		private set
		{
			AppSettings.SetDateTime("NextLessonReminder_", value);
		}
	}

	private static DateTime DailyLessonReminderUTC
	{
		get
		{
			return AppSettings.GetDateTime("DailyLessonReminder_");
		}
		set
		{
			AppSettings.SetDateTime("DailyLessonReminder_", value);
		}
	}

	public static bool PermissionLimitExceeded
	{
		get
		{
			// After two AskPermission calls the count reaches 2 and this turns true; enforcing it
			// is left to callers.
			return PermissionPopupCount >= 2;
		}
	}

	public static void ScheduleReminder(PushPermissionContext notificationType, PushPermissionSource source, TimeSpan delay)
	{
		switch (notificationType)
		{
		case PushPermissionContext.FreeLessonReminder:
			ScheduleLocalNotification("Your free " + ProfileManager.CurrentInstrument + " lesson is now available", delay);
			break;
		case PushPermissionContext.DailyLessonReminder:
			ScheduleLocalNotification("Time to play your daily lesson!", delay);
			// Stored as now plus delay so DailyLessonReminderScheduled can tell whether the
			// reminder is still pending.
			DailyLessonReminderUTC = DateTime.UtcNow + delay;
			ReminderTracker.Record(ReminderEvent.ScheduledReminder);
			break;
		}
		NotificationAnalytics.ReminderSent(notificationType, source);
	}

	public static void ScheduleNotification(string message, TimeSpan delay, string deepLink)
	{
		ScheduleLocalNotification(message, delay, string.IsNullOrEmpty(deepLink) ? null : new Dictionary<string, object>
		{
			{ "dl", deepLink }
		});
	}

	public static void ScheduleLocalNotification(string message, TimeSpan delay, Dictionary<string, object> userData = null)
	{
		if (userData != null)
		{
			// The cast drops fractions, e.g. a 90.9 s delay fires after 90 s; each data value
			// becomes text through ToString, so none may be null.
			Pushwoosh.Instance.ScheduleLocalNotification(message, (int)delay.TotalSeconds, userData.ToDictionary(GetKey, GetValueText));
		}
		else
		{
			Pushwoosh.Instance.ScheduleLocalNotification(message, (int)delay.TotalSeconds);
		}
	}

	public static UniRx.IObservable<bool> AskPermission(PushPermissionContext notificationType, PushPermissionSource source)
	{
		// Counted when called, before the user answers, so a dismissed popup still counts toward
		// the limit.
		PermissionPopupCount++;
		return GenericChoicePopup.ShowAsObservable(notificationType.GetTitle(), notificationType.GetMessage(), new string[2]
		{
			notificationType.GetConfirmButtonText(),
			"No thanks"
		}, true).Select(delegate(int? choice)
		{
			// A null choice means the popup closed without a button and yields false with no
			// analytics; index 0 is the confirm button.
			if (choice.HasValue)
			{
				NotificationAnalytics.PushPermissionAsked(source, choice.Value == 0);
				return choice.Value == 0;
			}
			return false;
		});
	}

	private static void ShowEnableNotificationsPopup()
	{
		// Where the app can open its settings page, OK (index 0) opens it via OnEnablePopupClosed;
		// otherwise a single-button popup only gives directions.
		if (NativeAppSettings.CanOpenApplicationSettings)
		{
			GenericChoicePopup.ShowAsObservable("Enable notifications", "To receive notifications please enable them on your device", new string[2]
			{
				"OK",
				"Cancel"
			}, false).Subscribe(OnEnablePopupClosed);
		}
		else
		{
			GenericChoicePopup.Show("How to allow notifications", "To receive notifications please go to Settings / Notifications / Privaren", new string[1]
			{
				"OK"
			}, null, false);
		}
	}

	private static bool ShouldPromptForSettings(bool enabled)
	{
		return enabled && !PushNotificationsListener.ArePushEnabledOnDevice;
	}

	private static void OnPushToggled(bool enabled)
	{
		ShowEnableNotificationsPopup();
	}

	private static string GetKey(KeyValuePair<string, object> pair)
	{
		return pair.Key;
	}

	private static string GetValueText(KeyValuePair<string, object> pair)
	{
		return pair.Value.ToString();
	}

	private static void OnEnablePopupClosed(int? choice)
	{
		if (choice.HasValue && choice.Value == 0)
		{
			NativeAppSettings.OpenApplicationSettings();
		}
	}
}
