/// <summary>
/// The server's subscription notices (SubscriptionInfoData.Type) as the subscription manager
/// passes them on.
/// </summary>
public enum SubscriptionNotification {
    Subscribed,
    Unsubscribed,
    Upgraded,
    PaymentIncidentCleared
}
