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
}
