/*
 * A tuner intro page that logs each choice, then waits for TunerPreparation before passing it to
 * the base callback; if preparation reports not ready, the callback never runs.
 */
using UnityEngine;

public class TunerIntroMenuPage : TunerIntroMenuBase<TunerIntroMenuPage>
{
    public override void OnNoInstrumentSelected()
    {
        base.OnNoInstrumentSelected();
        TunerAnalyticsHelper.NoInstrumentFromTutorial("Tuner Intro");
    }

    protected override void OnButtonPressed(TunerDialog.ButtonPressed buttonPressed)
    {
        TunerAnalyticsHelper.IntroContinued();

        TunerPreparation.Prepare(ready =>
        {
            if (!ready)
            {
                return;
            }
            TunerAnalyticsHelper.IntroFinished();
            base.OnButtonPressed(buttonPressed);
        });
              
    }
}
