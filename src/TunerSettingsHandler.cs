using UnityEngine;

/// <summary>
/// The player's choice on the tuner intro pages (or Tuned when the tuning tutorial was finished),
/// and whether tuning is skipped from now on for the current instrument (kept in PlayerPrefs, one key pair per instrument).
/// </summary>
public static class TunerSettingsHandler
{
    public enum TunerSettingsPref
    {
        Unknown,
        TuneNow,
        Skipped,
        NoInstrument,
        Tuned
    }

    private const string SkipTunerKey = "TunerSkipped_";
    private const string NoInstrumentKey = "TunerNoInstrument_";

    /// <summary>
    /// Stores the choice for the current instrument: skipTuner when the player chose not to tune,
    /// noInstrument when they have no instrument at hand.
    /// </summary>
    public static void SaveTunerSettings(bool skipTuner, bool noInstrument)
    {
        string instrument = InstrumentEx.DisplayString(ProfileManager.CurrentInstrument);
        PlayerPrefs.SetInt(SkipTunerKey + instrument, skipTuner ? 1 : 0);
        PlayerPrefs.SetInt(NoInstrumentKey + instrument, noInstrument ? 1 : 0);
        PlayerPrefs.Save();
    }
}
