using UnityEngine;

/// <summary>
/// App-wide settings that the ProjectContext sets up: the one player synth shared by the app and
/// the MIDI sensitivity the user chose, stored in PlayerPrefs as "Low" or "High".
/// </summary>
public static class AppSettings
{
    const string MidiSensitivityKey = "midiSensitivity";
    const float LowMidiSensitivity = 0.2f;
    const float HighMidiSensitivity = 0.8f;

    public static PlayerSynthProxy PlayerSynth { get; set; }

    /// <summary>
    /// "Low" gives 0.2; "High", no value or any other text gives 0.8.
    /// </summary>
    public static float GetMidiSensitivity()
    {
        return PlayerPrefs.GetString(MidiSensitivityKey, "High") == "Low" ? LowMidiSensitivity : HighMidiSensitivity;
    }

    /// <summary>
    /// A UTC time kept in PlayerPrefs as round-trip text; DateTime.MinValue when none is stored or
    /// the text is not a time.
    /// </summary>
    public static System.DateTime GetDateTime(string key)
    {
        System.DateTime time;
        return System.DateTime.TryParseExact(PlayerPrefs.GetString(key, string.Empty), "o",
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out time)
            ? time.ToUniversalTime() : System.DateTime.MinValue;
    }

    public static void SetDateTime(string key, System.DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture));
    }
}
