/// <summary>
/// Why the game asks for permission to send push notifications; each context has its own title, message and analytics name.
/// </summary>
public enum PushPermissionContext
{
    GeneralReminder,
    DailyLessonReminder,
    FreeLessonReminder,
    EduNotifications,
    PurchasedContent,
}
