/*
 * Builds an instrument's set of AudioPresets, keyed by the enum's integer value, and tracks the
 * current one. It moves between them while keeping the calibration state, and stores each preset's
 * volume and gain in PlayerPrefs. The voice instrument gets a single preset; any other instrument
 * gets four.
 */
using System.Collections.Generic;
using UnityEngine;

public class PresetManager
{
	private PresetEnum currentPresetEnum;
	private Calibration calibrationState;
	
	private Dictionary<int, AudioPreset> presets;

	private IUserProfileManager instrumentProvider;

	public PresetManager(IUserProfileManager instrumentProvider, Instrument instrument)
	{
		this.instrumentProvider = instrumentProvider;

		if (instrument == Instrument.Voice) {
			presets = new Dictionary<int, AudioPreset > ()
			{ {(int)PresetEnum.FeedthroughReverb, new VocalMixerAudioEffectPreset()} };
		
			CurrentPresetEnum = PresetEnum.FeedthroughReverb;
			AudioEffectsManager.InitVoiceEffects();
			return;
		}

		presets = new Dictionary<int, AudioPreset > ()
		{ 
			{(int)PresetEnum.Feedthrough, new Feedthrough()}, 
			{(int)PresetEnum.Room, new PopMenu()}, 
			{(int)PresetEnum.Clean, new RockMenu()}, 
			{(int)PresetEnum.Distortion, new Cowboy()}
		};

		CurrentPresetEnum = PresetEnum.Feedthrough;
		AudioEffectsManager.InitGuitarEffects();		
	}

	public AudioPreset CurrentPreset { get; private set; }

	public PresetEnum CurrentPresetEnum
	{
		get { return currentPresetEnum; }

		private set
		{
			// Values with no entry are ignored, so stepping past either end leaves the current
			// preset selected.
			if (presets.ContainsKey((int)value))
			{
				currentPresetEnum = value;
				CurrentPreset = presets[(int)currentPresetEnum];
			}
		}
	}

	public void SetCalibrationState(Calibration state)
	{
		calibrationState = state;
		CurrentPreset.ApplyCalibrationState(state);
	}

	int NumberOfPresets
	{
		get { return presets.Count; }
	}

	public bool IsFirstPreset { get { return CurrentPresetEnum == PresetEnum.Feedthrough; } }
	/// <summary>
	/// This compares the enum's integer value with the count. With four guitar presets, it is true
	/// when the value is 3.
	/// </summary>
	public bool IsLastPreset { get { return (int)CurrentPresetEnum == NumberOfPresets - 1; } }

	public void SetInputMonitoring(bool enabled)
	{
		// Does nothing until the engine exists and the effects are initialized.
		if (AudioEngine.Instance == null || !AudioEffectsManager.Initialized)
		{
			return;
		}

		AudioEngine.Instance.InputMonitoringEnabled = enabled;
	}
	
	public void SaveCurrentPresetSettings()
	{
		PlayerPrefs.SetFloat(GetVolumeKey(), CurrentPreset.RelativeVolume);
		PlayerPrefs.SetFloat(GetGainKey(), CurrentPreset.RelativeGain);
	}

	public void SelectPreset(PresetEnum preset)
	{
		CurrentPresetEnum = preset;
		// Unlike NextPreset, this neither saves settings nor reapplies the calibration state.
		CurrentPreset.SetPreset();
	}

	public void NextPreset()
	{		
		// Saving must come before the switch, because the keys include CurrentPresetEnum.
		SaveCurrentPresetSettings();
		CurrentPresetEnum = CurrentPresetEnum + 1;
		CurrentPreset.ApplyCalibrationState(calibrationState);
		CurrentPreset.SetPreset();
	}

	public void PreviousPreset()
	{		
		SaveCurrentPresetSettings();
		CurrentPresetEnum = CurrentPresetEnum - 1;
		CurrentPreset.ApplyCalibrationState(calibrationState);
		CurrentPreset.SetPreset();
	}

	public string GetGainKey()
	{
		return BuildPreferenceKey("_gain");
	}

	public string GetVolumeKey()
	{
		return BuildPreferenceKey("_volume");
	}

	string BuildPreferenceKey(string suffix)
	{
		// The key joins the lowercased instrument string, the enum name and the suffix, e.g.
		// "...Room_volume". Keys therefore differ per instrument and per preset.
		return instrumentProvider.CurrentInstrument.DisplayString().ToLower() + CurrentPresetEnum + suffix;
	}
}
