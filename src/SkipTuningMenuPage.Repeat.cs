/*
 * A tuner intro page that logs a no-instrument choice under "Tuning Tutorial" and closes itself
 * before handing any choice to the caller's callback.
 */
using UnityEngine;
using Newtonsoft.Json;

public class SkipTuningMenuPage : TunerIntroMenuBase<SkipTuningMenuPage>
{
    public override void OnNoInstrumentSelected()
    {
        base.OnNoInstrumentSelected();
        TunerAnalyticsHelper.NoInstrumentFromTutorial("Tuning Tutorial");
    }

    protected override void OnButtonPressed(TunerDialog.ButtonPressed buttonPressed)
    {
        this.Close();
        base.OnButtonPressed(buttonPressed);
    }

}
