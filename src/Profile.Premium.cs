using System.Collections.Generic;

/// <summary>
/// The premium half of the profile: the subscription that the server's /profile answer holds under
/// "premium" (empty when there is none).
/// </summary>
public partial class Profile
{
    private Subscription subscription;

    public Subscription Subscription
    {
        get { return subscription; }
    }

    public string PremiumPlan
    {
        get { return Subscription.PremiumPlan; }
    }

    public SubscriptionProductInfo Plan
    {
        get { return Subscription.Plan; }
    }

    /// <summary>Read from the profile's answer when the profile is made.</summary>
    partial void LoadSubscription(Dictionary<string, object> json)
    {
        subscription = new Subscription();
        subscription.Initialize(json.Get<Dictionary<string, object>>("premium", true, null) ?? new Dictionary<string, object>());
    }

    public bool IsPremium()
    {
        return Subscription.IsPremiumActive();
    }

    public bool IsPremiumSubscriber()
    {
        return Subscription.IsSubscriptionActive();
    }

    public bool IsSubscribed()
    {
        return Subscription.IsSubscriptionActive();
    }

    /// <summary>A player with an active premium subscription may take another daily lesson the same day.</summary>
    public bool CanAcquireDailyLesson()
    {
        return Subscription.IsPremiumActive();
    }
}
