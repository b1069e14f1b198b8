    /*
     * Base for singleton tuner intro menu pages. Show creates and opens the page, rewrites its
     * texts for the current instrument and stores a callback, and each button reports one
     * TunerSettingsPref through that callback. Skip and no-instrument save tuner settings first,
     * and back reports Unknown. Subclasses can override OnButtonPressed to delay or wrap the
     * report.
     */
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;
    using DG.Tweening;

    public abstract class TunerIntroMenuBase<T> : AnimatedMenuPage<T> where T : TunerIntroMenuBase<T>
    {
        public Text[] texts;

        static public void Show(System.Action<TunerSettingsHandler.TunerSettingsPref> callback)
        {
            MenuPage<T>.CreateInstance();
            MenuPage<T>.Instance.ShowInstance(callback);
        }

        void ShowInstance(System.Action<TunerSettingsHandler.TunerSettingsPref> callback)
        {
            Open();

            foreach (var text in texts)
            {
                // Every lowercase "instrument" in a label becomes the current instrument's display
                // name in lowercase, and the label keeps the edited text.
                text.text = text.text.Replace("instrument", InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower());
            }

            this.callback = callback;
        }

        static public void Hide()
        {
            if (MenuPage<T>.Instance == null)
                return;

            MenuPage<T>.Instance.Close();
        }

        public void OnContinueClicked()
        {
            OnButtonPressed(TunerSettingsHandler.TunerSettingsPref.TuneNow);
        }

        public void OnSkipClicked()
        {
            TunerSettingsHandler.SaveTunerSettings(true, false);
            OnButtonPressed(TunerSettingsHandler.TunerSettingsPref.Skipped);
        }

        public virtual void OnNoInstrumentSelected()
        {
            TunerSettingsHandler.SaveTunerSettings(true, true);
            OnButtonPressed(TunerSettingsHandler.TunerSettingsPref.NoInstrument);
        }

        protected virtual void OnButtonPressed(TunerSettingsHandler.TunerSettingsPref option)
        {
            // Show must have run first, since the callback is only set there.
            callback.Invoke(option);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            callback.Invoke(TunerSettingsHandler.TunerSettingsPref.Unknown);
        }

        private System.Action<TunerSettingsHandler.TunerSettingsPref> callback;
    }
