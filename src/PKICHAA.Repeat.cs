/// <summary>
/// Why the game asks the player to allow push notifications (PushNotificationsManager's prompt
/// reason): a reminder when free playtime is back, a reminder to practise the instrument, consent
/// after the second lesson, or education notifications.
/// </summary>
public enum PKICHAA
{
    FreePlaytimeReminder,
    InstrumentReminder,
    SecondLessonConsent,
    EduNotifications
}
