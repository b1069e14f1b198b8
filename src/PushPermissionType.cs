/// <summary>
/// Why the game asks the player to allow push notifications (the reason PushNotificationsManager's prompt
/// is shown for; PushNotificationPermissionPopup takes its title, message and confirm label from it): a
/// reminder when free playtime is back, a reminder to practise the instrument, consent after the second
/// lesson, education notifications, the daily lesson's reminder, the daily login challenge's reminder.
/// </summary>
public enum PushPermissionType
{
    FreePlaytimeReminder,
    InstrumentReminder,
    SecondLessonConsent,
    EduNotifications,
    DailyLessonReminder,
    DailyLoginChallengeReminder
}
