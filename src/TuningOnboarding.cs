using System.Collections.Generic;

/// <summary>
/// The tuning step of onboarding: how it ended (tuned, skipped, no instrument at hand) is
/// reported once the tutorial closes, and the onboarding goes on from it.
/// </summary>
public static class TuningOnboarding
{
    public static void Skip(TunerSettingsHandler.TunerSettingsPref reason)
    {
        Analytics.TrackEvent("Tuning Onboarding Ended", new Dictionary<string, object> { { "Reason", reason.ToString() } }, true, false);
        OnboardingManager.OnTuningChoiceMade(reason);
    }
}
