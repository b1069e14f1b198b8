/*
 * Tuner intro page that logs a Tuner Intro analytics event for no-instrument and reports each
 * choice only once the online loader observable emits.
 */
using UniRx;

public class TunerIntroMenuPage : TunerIntroMenuBase<TunerIntroMenuPage>
{
    public override void OnNoInstrumentSelected()
    {
        base.OnNoInstrumentSelected();
        Analytics.SendTunerPrefEvent("Tuner Intro");
    }

    protected override void OnButtonPressed(TunerSettingsHandler.TunerSettingsPref option)
    {
        VascoLoaderObservable.GetLoader(isOffline: false).Subscribe(_ =>
            base.OnButtonPressed(option)
        );
    }
}
