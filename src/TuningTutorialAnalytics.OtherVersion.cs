using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Sends analytics events about the user's behavior while tuning for the first time.
/// </summary>
public class TuningTutorialAnalytics : MonoBehaviour
{
	/// <summary>
	/// Zenject calls this after injection. The subscription follows whichever tuner is active,
	/// skips null tuners, and ends with this component.
	/// </summary>
	[Inject]
	public void Initialize(AudioTracker audioTracker)
	{
		audioTracker.ActiveTuner.SelectAndSwitchWhereNotNull(tuner => tuner.StringTuned)
			.Subscribe(HandleOneStringTuned)
			.AddTo(this);
	}

	private void Awake ()
	{
		// These events are static, so each subscription is removed again in OnDestroy.
		TunerHistory.OnRedStringHighlight += HandleRedStringHighlight;
		StringButton.OnPressed += HandleStringButtonPressed;
		AudioSetupMenuPage.OnAudioSetupClosed += HandleAudioSetupClosed;
		AudioSetup.OnSettingsChanged += HandleAudioSettingsChanged;
	}

	private void OnDestroy ()
	{
		TunerHistory.OnRedStringHighlight -= HandleRedStringHighlight;
		StringButton.OnPressed -= HandleStringButtonPressed;
		AudioSetupMenuPage.OnAudioSetupClosed -= HandleAudioSetupClosed;
		AudioSetup.OnSettingsChanged -= HandleAudioSettingsChanged;
	}

	/// <summary>
	/// Handles when one string was tuned.
	/// </summary>
	/// <param name="tunedString">The data of the string that was tuned.</param>
	private void HandleOneStringTuned(StringTunedEvent tunedString)
	{
		AnalyticsManager.TrackEvent("String Tuned", new Dictionary<string, object>()
		{
			{ "String", GetStringName(tunedString.StringIndex) }
		}, true, true);
	}

	/// <summary>
	/// Handles when we highlight a red string on the screen.
	/// </summary>
	/// <param name="stringIndex">The index of the string to be highlighted.</param>
	/// <param name="highlight">If set to <c>true</c> the string will be highlighted.</param>
	private void HandleRedStringHighlight (int stringIndex, bool highlight)
	{
		// Only adding a highlight counts as a wrong string played.
		if (!highlight)
		{
			// We're removing the highlight, no need to track.
			return;
		}

		AnalyticsManager.TrackEvent("Wrong String Played", new Dictionary<string, object>()
		{
			{ "String", GetStringName(stringIndex) }
		}, true, true);
	}

	/// <summary>
	/// Handles when a string button is pressed in tutorial mode.
	/// </summary>
	/// <param name="stringIndex">The index of the string whose button was pressed.</param>
	private void HandleStringButtonPressed (int stringIndex)
	{
		AnalyticsManager.TrackEvent("Retuning", new Dictionary<string, object>()
		{
			{ "String", GetStringName(stringIndex) }
		}, true, false);
	}

	public static void ReplayVideoClicked ()
	{
		AnalyticsManager.TrackClickEvent("Replay Video", null, true, false);
	}

	private void HandleAudioSetupClosed ()
	{
		AnalyticsManager.TrackEvent("Audio Setup Action", new Dictionary<string, object>()
		{
			{ "Result", "Continued Tuning" }
		}, true, false);
	}

	private void HandleAudioSettingsChanged ()
	{
		AnalyticsManager.TrackEvent("Audio Setup Action", new Dictionary<string, object>()
		{
			{ "Result", "Input Changed" }
		}, true, false);
	}

	/// <summary>
	/// Gets the name of the string.
	/// </summary>
	/// <param name="stringIndex">The index of the string from 0 and above, index 0 being the highest pitched string</param>
	/// <returns>The note name followed by the string number.</returns>
	private string GetStringName(int stringIndex)
	{
		// In the tuner, string names are from lowest to highest and index is reversed
		int tunerStringIndex = ProfileManager.CurrentInstrument.GetStringCount() - stringIndex;
		// The note name uses the original index and the number the reversed one; with 6 strings,
		// index 0 gets number 6 and index 5 gets 1.
		return SingletonBehaviour<MicrophoneHandler>.Instance.GetTuningNoteName(stringIndex) + tunerStringIndex;
	}
}
