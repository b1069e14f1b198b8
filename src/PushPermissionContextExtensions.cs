/*
 * Maps each push permission context to the title, body text and confirm button label of a
 * permission prompt, and to a label for analytics. Each method is a switch whose default branch
 * also covers the cases it lists by name, so any context without its own case gets the generic
 * wording instead of failing.
 */
using UnityEngine;

public static class PushPermissionContextExtensions
{
    public static string GetTitle(this PushPermissionContext context)
    {
        switch (context)
        {
            case PushPermissionContext.FreeLessonReminder:
                return "Lesson reminders";
            case PushPermissionContext.EduNotifications:
                return "Don't miss any homework!";
            // PurchasedContent, DailyLessonReminder and GeneralReminder share the generic title,
            // and listing them above default only makes that choice visible.
            case PushPermissionContext.PurchasedContent:
            case PushPermissionContext.DailyLessonReminder:
            case PushPermissionContext.GeneralReminder:
            default:
                return "Push Notifications";
        }
    }

    public static string GetMessage(this PushPermissionContext context)
    {
        switch (context)
        {
            case PushPermissionContext.FreeLessonReminder:
                return
                    "Would you like to get reminded when the next free lesson is available for you?";
            // EduNotifications has its own title and message but still uses the generic button
            // label.
            case PushPermissionContext.EduNotifications:
                return
                    "Allow notifications so you can keep in touch with your teacher, your homework, and more.";
            case PushPermissionContext.PurchasedContent:
            case PushPermissionContext.GeneralReminder:
            case PushPermissionContext.DailyLessonReminder:
            default:
                return
                    "Allow notifications to get lesson reminders, updates about friends activity, new content and more.";
        }
    }

    public static string GetConfirmButtonText(this PushPermissionContext context)
    {
        switch (context)
        {
            // Only FreeLessonReminder gets its own button label, and every other context shows the
            // same one.
            case PushPermissionContext.FreeLessonReminder:
                return "Remind me";
            case PushPermissionContext.PurchasedContent:
            case PushPermissionContext.GeneralReminder:
            case PushPermissionContext.DailyLessonReminder:
            case PushPermissionContext.EduNotifications:
            default:
                return "Okay";
        }
    }

    public static string ToAnalyticsString(this PushPermissionContext context)
    {
        switch (context)
        {
            case PushPermissionContext.FreeLessonReminder:
                return "Free Lesson Reminder";
            // DailyLessonReminder has its own analytics label even though its prompt text is
            // generic, so analytics can tell it apart from PurchasedContent and GeneralReminder.
            case PushPermissionContext.DailyLessonReminder:
                return "Daily Lesson Reminder";
            case PushPermissionContext.EduNotifications:
                return "Edu Notifications";
            case PushPermissionContext.PurchasedContent:
            case PushPermissionContext.GeneralReminder:
            default:
                return "Default Push Permission";
        }
    }
}
