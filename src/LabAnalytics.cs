/*
 * Builds the parameters for the instrument mixer's analytics events and passes each to
 * AnalyticsUtil.LogEvent, with the flags true and false for every event except the feedback loop.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LabAnalytics
{
    public static void RecordLabOpen()
    {
        string selectedInput, selectedOutput;
        // Without a platform audio manager, falls back to the devices selected in AudioEngine.
        var platformSpecific = SingletonBehaviour<PlatformAudioManager>.Instance;
        if (platformSpecific != null)
        {
            // Reports the last entry of each list. An empty list reports an empty string.
            int lastIndex = platformSpecific.Inputs.Count - 1;
            selectedInput = lastIndex >= 0 ? platformSpecific.Inputs[lastIndex].ToString() : string.Empty;

            lastIndex = platformSpecific.Outputs.Count - 1;
            selectedOutput = lastIndex >= 0 ? platformSpecific.Outputs[lastIndex].ToString() : string.Empty;
        }
        else
        {
            // AudioEngine.Instance is read without a null check, so this branch expects the engine
            // to exist.
            var aEngine = AudioEngine.Instance;
            selectedInput = aEngine.SelectedInputDevice();
            selectedOutput = aEngine.SelectedOutputDevice();
        }

        var LabParams = new Dictionary<string, object>
        {
            { "inputDevice", selectedInput},
            { "outputDevice", selectedOutput}
        };

        AnalyticsUtil.LogEvent("Instrument mixer opened", LabParams, true, false);
    }

    /// <summary>
    /// notesNumber is reported under PresetChangesNum.
    /// </summary>
    public static void RecordLabClose(int notesNumber, float timeSpent, bool fxEnabled, float gainValue, float volumeValue)
    {
        var LabParams = new Dictionary<string, object>
        {
            { "PresetChangesNum", notesNumber },
            { "TimeSpent", Mathf.Round(timeSpent * 10f) / 10f },
            { "EffectsEnabled", fxEnabled },
            { "Gain", Mathf.Round(gainValue * 10f) / 10f },
            { "Volume", Mathf.Round(volumeValue * 10f) / 10f }
        };

        AnalyticsUtil.LogEvent("Instrument mixer closed", LabParams, true, false);
    }

    public static void RecordFeedbackLoop()
    {
        // Sends no parameters, and unlike the other lab events the last flag is true.
        AnalyticsUtil.LogEvent("Feedback loop detected", null, true, true);
    }

	public static void RecordEffectState(string presetName, bool newState)
	{
		var LabParams = new Dictionary<string, object>
		{
			{ "PresetName", presetName},
			{ "State", newState}
		};

		AnalyticsUtil.LogEvent("Effect state changed", LabParams, true, false);
	}

	public static void RecordFxOnSongStart(string presetName, bool newState)
	{
		var LabParams = new Dictionary<string, object>
		{
			{ "PresetName", presetName},
			{ "State", newState}
		};

		// Same parameters as the effect-state event; only the event name marks song start or,
		// below, song end.
		AnalyticsUtil.LogEvent("Effects on Song Start", LabParams, true, false);
	}

	public static void RecordFxOnSongEnd(string presetName, bool newState)
	{
		var LabParams = new Dictionary<string, object>
		{
			{ "PresetName", presetName},
			{ "State", newState}
		};

		AnalyticsUtil.LogEvent("Effects on Song End", LabParams, true, false);
	}
}
