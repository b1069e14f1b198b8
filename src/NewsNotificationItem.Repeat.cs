/// <summary>
/// Plain notification row using only the base headline, timestamp and read-state behaviour.
/// </summary>
public class NewsNotificationItem : NotificationItem<BasicNotificationData>
{
}
