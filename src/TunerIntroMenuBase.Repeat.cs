/*
 * Shared base for tuner intro pages. Show creates the page's singleton instance, opens it, fills
 * the current instrument's name into its texts and stores the caller's callback. Each button maps
 * to a TunerDialog.ButtonPressed value and goes through the overridable OnButtonPressed, which by
 * default just invokes that callback; back navigation reports Unknown. Show must run before any
 * button or back press so the callback is set.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public abstract class TunerIntroMenuBase<T> : AnimatedMenuPage<T> where T : TunerIntroMenuBase<T>
{
    public UnityEngine.UI.Text[] texts;

    private System.Action<TunerDialog.ButtonPressed> callback;

    public static void Show(System.Action<TunerDialog.ButtonPressed> callback)
    {
        MenuPage<T>.CreateInstance();
        MenuPage<T>.Instance.ShowInstance(callback);
    }

    private void ShowInstance(System.Action<TunerDialog.ButtonPressed> callback)
    {
        this.Open();
        foreach (UnityEngine.UI.Text text in texts)
        {
            // Every lowercase "instrument" becomes the lowercased display name. The Text is
            // rewritten in place, so a later Show on the same instance finds the word already
            // replaced.
            text.text = text.text.Replace("instrument", InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower());
        }

        this.callback = callback;
    }

    public static void Hide()
    {
        // Hide does nothing if no instance has been created.
        if (MenuPage<T>.Instance == null)
        {
            return;
        }

        MenuPage<T>.Instance.Close();
    }

    public void OnContinueClicked()
    {
        OnButtonPressed(TunerDialog.ButtonPressed.TuneNow);
    }

    public void OnSkipClicked()
    {
        TunerAnalyticsHelper.SkipOrNoInstrument(true, false);
        OnButtonPressed(TunerDialog.ButtonPressed.Tuned);
    }

    public virtual void OnNoInstrumentSelected()
    {
        TunerAnalyticsHelper.SkipOrNoInstrument(true, true);
        OnButtonPressed(TunerDialog.ButtonPressed.NoInstrument);
    }

    protected virtual void OnButtonPressed(TunerDialog.ButtonPressed buttonPressed)
    {
        this.callback(buttonPressed);
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
        this.callback(TunerDialog.ButtonPressed.Unknown);
    }
}
