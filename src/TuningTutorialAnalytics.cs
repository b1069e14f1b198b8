/*
 * Turns tuner, string-button and audio-setup events into analytics events in the "Tuning Tutorial"
 * category while this component exists. Handlers are subscribed in Awake and removed in OnDestroy.
 * Each builds a one-entry parameter dictionary. String events name the string by its tuning note
 * plus a number counted down from the instrument's string count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TuningTutorialAnalytics : MonoBehaviour
{
    private void Awake()
    {
        TunerHistory.OnOneStringTuned += HandleOneStringTuned;
        TunerHistory.OnRedStringHighlight += HandleRedStringHighlight;
        StringButton.OnPressed += HandleStringButtonPressed;
        AudioSetupMenuPage.OnAudioSetupClosed += new Action(HandleAudioSetupClosed);
        AudioSetup.OnSettingsChanged += new Action(HandleAudioSettingsChanged);
    }

    private void OnDestroy()
    {
        TunerHistory.OnOneStringTuned -= HandleOneStringTuned;
        TunerHistory.OnRedStringHighlight -= HandleRedStringHighlight;
        StringButton.OnPressed -= HandleStringButtonPressed;
        // Removing a newly created delegate works because delegate equality compares the target
        // and the method.
        AudioSetupMenuPage.OnAudioSetupClosed -= new Action(HandleAudioSetupClosed);
        AudioSetup.OnSettingsChanged -= new Action(HandleAudioSettingsChanged);
    }

    private void HandleOneStringTuned(int index)
    {
        Analytics.LogEvent("String Tuned", "Tuning Tutorial", string.Empty, new Dictionary<string, string> { { "String", GetStringName(index) } }, true, true);
    }

    private void HandleRedStringHighlight(int index, bool highlight)
    {
        // Only turning the highlight on is logged; clearing it is ignored.
        if (highlight)
        {
            Analytics.LogEvent("Wrong String Played", "Tuning Tutorial", string.Empty, new Dictionary<string, string> { { "String", GetStringName(index) } }, true, true);
        }
    }

    private void HandleStringButtonPressed(int index)
    {
        Analytics.LogEvent("Retuning", "Tuning Tutorial", string.Empty, new Dictionary<string, string> { { "String", GetStringName(index) } }, true, false);
    }

    /// <summary>
    /// Static, so it can be called without an instance. It logs without the tutorial category or
    /// any parameters.
    /// </summary>
    public static void ReplayVideoClicked()
    {
        Analytics.LogSimpleEvent("Replay Video", null, true, false);
    }

    private void HandleAudioSetupClosed()
    {
        Analytics.LogEvent("Audio Setup Action", "Tuning Tutorial", string.Empty, new Dictionary<string, string> { { "Result", "Continued Tuning" } }, true, false);
    }

    private void HandleAudioSettingsChanged()
    {
        Analytics.LogEvent("Audio Setup Action", "Tuning Tutorial", string.Empty, new Dictionary<string, string> { { "Result", "Input Changed" } }, true, false);
    }

    private string GetStringName(int index)
    {
        // Strings are numbered in reverse of their index. On a six-string instrument, index 0
        // becomes string 6 and index 5 becomes string 1, each appended to that string's note name.
        int number = ProfileManager.CurrentInstrument.GetStringCount() - index;
        return MicrophoneHandler.Instance.GetTuningNoteName(index) + number;
    }
}
