/*
 * Static helpers that log instrument mixer events to analytics. Each one packs its values into a
 * string dictionary and logs it under the InstrumentMixer category. Opened describes the devices
 * from PlatformAudioManager when one exists, and otherwise from the audio engine's selected
 * devices.
 */
using System.Collections.Generic;
using DSP;

public static class InstrumentMixerPanelAnalytics
{
    public static void Opened()
    {
        PlatformAudioManager apm = PlatformAudioManager.Instance;
        string inputDevice;
        string outputDevice;
        if (apm != null)
        {
            // The last entries in the input and output lists are reported as the devices.
            int inputIndex = apm.Inputs.Count - 1;
            int outputIndex = apm.Outputs.Count - 1;
            inputDevice = apm.Inputs[inputIndex].ToString();
            outputDevice = apm.Outputs[outputIndex].ToString();
        }
        else
        {
            // Without a platform audio manager, the engine's selected device names are used
            // instead.
            AudioEngine ae = AudioEngine.Instance;
            inputDevice = ae.SelectedInputDevice();
            outputDevice = ae.SelectedOutputDevice();
        }

        Dictionary<string, string> info = new Dictionary<string, string>
        {
            { "inputDevice", inputDevice },
            { "outputDevice", outputDevice }
        };

        Analytics.Log("Instrument mixer opened", "InstrumentMixer", "", info);
    }

    public static void Closed(int presetChangesNum, float timeSpent, bool effectsEnabled,
                      float gain, float volume)
    {
        Dictionary<string, string> info = new Dictionary<string, string>
        {
            { "PresetChangesNum", presetChangesNum.ToString() },
            { "TimeSpent", timeSpent.ToString("0.0") },
            { "EffectsEnabled", effectsEnabled.ToString() },
            { "Gain", gain.ToString("0.0") },
            { "Volume", volume.ToString("0.0") }
        };

        Analytics.Log("Instrument mixer closed", "InstrumentMixer", "", info);
    }

    public static void FeedbackLoopDetected()
    {
        Analytics.Log("Feedback loop detected", "InstrumentMixer", "", null, true, true);
    }

    public static void EffectStateChanged(string presetName, bool state)
    {
        // The Song Start and Song End methods log the same preset-and-state pair under different
        // event names.
        Analytics.Log("Effect state changed", "InstrumentMixer", "", new Dictionary<string, string>
        {
            { "PresetName", presetName },
            { "State", state.ToString() }
        });
    }

    public static void EffectsOnSongStart(string presetName, bool state)
    {
        Analytics.Log("Effects on Song Start", "InstrumentMixer", "", new Dictionary<string, string>
        {
            { "PresetName", presetName },
            { "State", state.ToString() }
        });
    }

    public static void EffectsOnSongEnd(string presetName, bool state)
    {
        Analytics.Log("Effects on Song End", "InstrumentMixer", "", new Dictionary<string, string>
        {
            { "PresetName", presetName },
            { "State", state.ToString() }
        });
    }
}
