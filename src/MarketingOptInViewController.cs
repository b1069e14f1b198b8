using UnityEngine;

/// <summary>
/// The marketing opt-in screen of the onboarding (offered when the tuning tutorial is left with
/// Continue). It is a native view of the mobile app; with no native view on this platform nothing is
/// shown, and the onboarding goes on.
/// </summary>
public static class MarketingOptInViewController
{
    public static void ShowOnboarding(bool force, bool animated)
    {
        Debug.Log("Marketing opt-in: no native view on this platform");
    }
}
