/// <summary>
/// Which paid features the signed-in player may use. Tab access comes with premium: the current
/// profile's subscription must be active for the current instrument, so an unpaid player, or no
/// signed-in player, has none.
/// </summary>
public static class FeatureAccess
{
    public static bool HasAccessToTab()
    {
        ProfileManager profileManager = SingletonBehaviour<ProfileManager>.Instance;
        if (profileManager == null || profileManager.Current == null || profileManager.Current.Subscription == null)
        {
            return false;
        }
        return profileManager.Current.Subscription.IsPremiumActive();
    }
}
