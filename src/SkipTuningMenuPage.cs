    /// <summary>
    /// Tuner intro page that logs a Tuning Tutorial analytics event after a no-instrument choice
    /// and closes before reporting any choice.
    /// </summary>
    public class SkipTuningMenuPage : TunerIntroMenuBase<SkipTuningMenuPage>
    {
        public override void OnNoInstrumentSelected()
        {
            base.OnNoInstrumentSelected();
            Analytics.SendTunerPrefEvent("Tuning Tutorial");
        }

        protected override void OnButtonPressed(TunerSettingsHandler.TunerSettingsPref option)
        {
            Close();
            base.OnButtonPressed(option);
        }
    }
