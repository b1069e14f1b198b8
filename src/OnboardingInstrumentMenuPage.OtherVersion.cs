/*
 * Drives the instrument step of onboarding. The voice button shows only when the platform supports
 * voice and configuration allows it. Picking an instrument preloads the instrument-selection
 * assets, and only then sets up player rank and switches the profile to that instrument.
 */
using UnityEngine;
using UniRx;

public class OnboardingInstrumentMenuPage: SimpleMenuPage<OnboardingInstrumentMenuPage>
{
    [SerializeField]
    private GameObject voiceButton;

    private Instrument instrument;

    protected override void Awake()
    {
        voiceButton.SetActive(PlatformDefines.VoicePlatforms && (bool)Configuration.VoiceAccess.AllowAccess);

        base.Awake();
    }

    public void SetInstrument(InstrumentToggle button)
    {
        instrument = button.Value;
        
        // OnInstrumentSet reads the instrument field when the preload emits, so a second pick made
        // before loading ends wins.
        AssetPreloader.Load(LoadPriority.Default, AssetGroup.InstrumentSelection, false)
            .Subscribe(_ =>
            {
                OnInstrumentSet();
            });
    }

    private void OnInstrumentSet()
    {
        PlayerRankManager.Init(instrument);

        SingletonBehaviour<ProfileManager>.Instance.SwitchInstrument(instrument, AuthStartUpMenuPage.ShowNextAuthScreen);
    }
}
