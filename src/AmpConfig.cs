/*
 * Keeps the active amplifier preset and switches between the four presets held in the dictionary,
 * each keyed by a PresetEnum value. Setting CurrentPresetEnum only changes which preset object is
 * current. Applying it to the audio effects is left to SetPreset, NextAmp and PreviousAmp, which
 * also call the preset's own SetPreset. The last calibration passed in is stored so that stepping
 * to another preset can apply it again. Before each step, the gain and volume are saved to
 * PlayerPrefs for each instrument and preset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Amp = PresetEnum;

public class AmpConfig
{

    /// <summary>
    /// The same preset objects live as long as this config, so each keeps its relative gain, volume
    /// and calibration between switches.
    /// </summary>
    private readonly Dictionary<Amp, AmpPreset> ampPresets =
        new Dictionary<Amp, AmpPreset>
        {
            {Amp.Feedthrough,   new Feedthrough() },
            {Amp.CleanTube,     new PopMenu() },
            {Amp.Rock,          new RockMenu() },
            {Amp.Cowboy,        new Cowboy() }
        };
    
    private Amp currentAmp;
    private Calibration calibration;

    public AmpConfig()
    {
        // Effects are initialised before the first preset is selected; the constructor selects
        // Feedthrough but does not call its SetPreset.
        AudioEffectsManager.InitGuitarEffects();
        CurrentPresetEnum = Amp.Feedthrough;  // initial settings
    }
    
    public AmpPreset CurrentPreset { get; private set; }

    public Amp CurrentPresetEnum
    {
        get { return currentAmp; }
        private set
        {
            currentAmp = value;
            // Keeps CurrentPreset in step with the enum; a value that is not one of the dictionary
            // keys makes the indexer throw KeyNotFoundException.
            CurrentPreset = ampPresets[currentAmp];
        }
    }

    public void SetCalibration(Calibration ampCalibration)
    {
        calibration = ampCalibration;
        // Only the current preset is updated here; the others get the stored calibration when
        // NextAmp or PreviousAmp moves to them.
        CurrentPreset.SetCalibration(ampCalibration);
    }

    private int NumberOfPresets
    {
        get { return ampPresets.Count; }
    }

    #region public functions

    public bool IsFirstPreset { get { return CurrentPresetEnum == Amp.Feedthrough; } }
    /// <summary>
    /// Compares the enum's numeric value with the count minus one, so with four presets the last is
    /// enum value 3; this holds only while the enum values run from 0 in steps of 1.
    /// </summary>
    public bool IsLastPreset { get { return (int)CurrentPresetEnum == NumberOfPresets - 1; } }

    public void PlaybackThrough(bool enable)
    {
        // turn strumming guitar through app speakers on see output signal
        if (AudioEngine.Instance == null || !AudioEffectsManager.Initialized)
        {
            return;
        }

        AudioEngine.Instance.InputMonitoringEnabled = enable;
    }

    public void PersistCurrentPreset()
    {
        // Keys come from InstrumentString, so each pair of instrument and preset keeps its own
        // saved volume and gain.
        PlayerPrefs.SetFloat(CurrentPresetVolumeString(), CurrentPreset.RelativeVolume);
        PlayerPrefs.SetFloat(CurrentPresetGainString(), CurrentPreset.RelativeGain);
    }

    public void SetPreset(Amp aPreset)
    {
        // Unlike NextAmp and PreviousAmp, this does not apply the stored calibration again.
        CurrentPresetEnum = aPreset;
        CurrentPreset.SetPreset();
    }

    public void NextAmp()
    {
        // Saving comes first so the values are written under the outgoing preset's key, before
        // CurrentPresetEnum changes.
        PersistCurrentPreset();

        // Steps the enum value up by one; check IsLastPreset before calling, since a value outside
        // the dictionary makes the setter's lookup throw.
        CurrentPresetEnum = CurrentPresetEnum + 1;
        CurrentPreset.SetCalibration(calibration);
        CurrentPreset.SetPreset();
    }

    public void PreviousAmp()
    {
        PersistCurrentPreset();

        // Mirror of NextAmp; check IsFirstPreset before calling.
        CurrentPresetEnum = CurrentPresetEnum - 1;
        CurrentPreset.SetCalibration(calibration);
        CurrentPreset.SetPreset();
    }

    #endregion
    
    public string CurrentPresetGainString()
    {
        return InstrumentString("_gain");
    }

    public string CurrentPresetVolumeString()
    {
        return InstrumentString("_volume");
    }

    private string InstrumentString(string aString)
    {
        // Adding the enum to a string uses its name, so for the Rock preset the volume key is the
        // lowercased instrument display string followed by Rock_volume.
        return (InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower() + CurrentPresetEnum + aString);
    }
}
