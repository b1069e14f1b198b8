// Loads what the onboarding tuning walkthrough plays before it starts: the tuning voice-overs (the string
// prompt, the tuned and the experienced-player clips). The observable gives one Unit when all are loaded,
// or the download's error (OnboardingManager then asks for the tuning choice again). Written from its caller.
using UniRx;

public static class TuningSongLoader
{
    private static readonly VoiceoverType[] TuningVoiceOvers = { VoiceoverType.NewbieRightString, VoiceoverType.NewbieTuneComplete, VoiceoverType.TuningExperienced };

    public static IObservable<Unit> Load(bool showLoadingScreen)
    {
        if (showLoadingScreen)
        {
            GenericLoadingScreen.Show(string.Empty);
        }

        return VoiceOverPlayer.Load(TuningVoiceOvers).DoOnTerminate(() =>
        {
            if (showLoadingScreen)
            {
                GenericLoadingScreen.Hide();
            }
        });
    }
}
