using UnityEngine;

/// <summary>
/// Settings kept on this device only (in PlayerPrefs): the audio engine's last working settings
/// string, which the next start hands to the engine, and whether the daily lesson was introduced.
/// Initialize reads them once; a setter writes through at once.
/// </summary>
public static class LocalSettings
{
    private const string AudioEngineSettingsKey = "audioEngineSettings";
    private const string DailyLessonIntroducedKey = "dailyLessonIntroduced";

    private static string audioEngineSettings;

    public static void Initialize()
    {
        audioEngineSettings = PlayerPrefs.GetString(AudioEngineSettingsKey, string.Empty);
    }

    public static string AudioEngineSettings
    {
        get
        {
            if (audioEngineSettings == null)
            {
                Initialize();
            }
            return audioEngineSettings;
        }
        set
        {
            audioEngineSettings = value ?? string.Empty;
            PlayerPrefs.SetString(AudioEngineSettingsKey, audioEngineSettings);
            PlayerPrefs.Save();
        }
    }

    public static bool IsDailyLessonIntroduced
    {
        get { return PlayerPrefs.GetInt(DailyLessonIntroducedKey, 0) == 1; }
        set
        {
            PlayerPrefs.SetInt(DailyLessonIntroducedKey, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}
