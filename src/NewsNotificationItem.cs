/// <summary>
/// Uses only base behaviour: server headline, timestamp and red dot.
/// </summary>
public class NewsNotificationItem : NotificationItem<NewsData> {}
