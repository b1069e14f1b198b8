using System;

/// <summary>
/// A source of data that notifications depend on; it reports each finished fetch.
/// </summary>
public interface INotificationDependency
{
    event Action<NotificationStore.NotificationCategory, NotificationStore.FetchResult> DependencyUpdatedEvent;
}
