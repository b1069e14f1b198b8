using UnityEngine;

/// <summary>
/// The user's choice whether spoken voice-overs play (the piano finger calibration asks before
/// its first voice-over). Kept in PlayerPrefs; on unless turned off.
/// </summary>
public static class VoiceoverSettings
{
    const string PrefKey = "VoiceoverPlayingEnabled";

    public static bool IsVoiceoverPlayingEnabled()
    {
        return PlayerPrefs.GetInt(PrefKey, 1) != 0;
    }
}
