using UniRx;

/// <summary>
/// Tells pages of the subscription changes the server notifies, e.g. a paywall that closes once
/// the user has subscribed.
/// </summary>
public interface IManagingSubscription {
    IObservable<SubscriptionNotification> SubscriptionNotifications { get; }
}
