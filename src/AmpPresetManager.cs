/*
 * Maps 0–1 control values for gain, volume and tube-amp filter cutoffs onto each preset's own
 * ranges and pushes the results into the static AudioEffectsManager. AmpPreset holds two range
 * pairs, default and calibrated, and SetParam picks which pair later AdjustGain and AdjustVolume
 * calls write into. Gain is applied at once. Volume rises are ramped on a background thread that
 * keeps following the latest target. AmpPresetManager keeps one preset per PresetEnum value, steps
 * through them in enum order, and saves each preset's relative volume and gain in PlayerPrefs
 * under an instrument- and preset-specific key.
 */
using UnityEngine;

#pragma warning disable 1591

public abstract class AmpPreset
{
    /// <summary>
    /// Active gain range; it refers to DefaultGain or CalibratedGain depending on the last SetParam
    /// call, so UpdateValue through it changes that shared object.
    /// </summary>
    private PresetParameter GainParam;
    private PresetParameter VolumeParam;

    private System.Threading.Thread VolumeAdjustThread;
    /// <summary>
    /// Is true for the whole of RampVolume and is read by AdjustVolume on the caller's thread;
    /// volatile so the caller sees the ramp thread's writes.
    /// </summary>
    private volatile bool isAdjustingVolume = false;

    private PresetParameter DefaultGain;
    private PresetParameter DefaultVolume;

    public float RelativeGain { get; private set; }

    public float RelativeVolume { get; protected set; }

    public string PresetName { get; private set; }

    /// <summary>
    /// A linear range with a current value; nothing clamps, so relative inputs outside 0–1
    /// extrapolate beyond MinValue or MaxValue.
    /// </summary>
    protected class PresetParameter
    {
        public readonly float MinValue;
        public readonly float MaxValue;

        public PresetParameter(float minValue, float maxValue, float currentValue = 0f)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            CurrentValue = currentValue;
        }

        public float CurrentValue
        {
            get;
            set;
        }

        public void UpdateValue(float relativeValue)
        {
            // Example: Min 20, Max 200, relative 0.25 gives 20 + 0.25 * 180 = 65.
            CurrentValue = MinValue + relativeValue * (MaxValue - MinValue);
        }
    }

    /// <summary>
    /// Gain and volume start on the default ranges until SetParam switches them; null tube-amp
    /// ranges make the two AdjustTubeAmp methods return without effect.
    /// </summary>
    protected AmpPreset(string presetName, PresetParameter defaultGain, PresetParameter defaultVolume, PresetParameter calibratedGain, PresetParameter calibratedVolume, PresetParameter tubeAmpHighPass = null, PresetParameter tubeAmpLowPass = null)
    {
        PresetName = presetName;
        GainParam = defaultGain;
        VolumeParam = defaultVolume;
        DefaultGain = defaultGain;
        DefaultVolume = defaultVolume;
        CalibratedGain = calibratedGain;
        CalibratedVolume = calibratedVolume;
        TubeAmpHPRange = tubeAmpHighPass;
        TubeAmpLPRange = tubeAmpLowPass;
    }

    /// <summary>
    /// Overridable hook; AdjustGain reaches AudioEffectsManager only through this.
    /// </summary>
    protected virtual void SetGain(float value)
    {
        AudioEffectsManager.Gain = value;
    }

    protected virtual void SetVolume(float value)
    {
        AudioEffectsManager.Volume = value;
    }

    public void SetParam(Calibration mode)
    {
        switch (mode)
        {
            // Default mode also resets input gain to 1 and noise floor to 0, while Calibrated
            // leaves both untouched.
            case Calibration.Default:
                AudioEffectsManager.SetInputGain(1f);
                AudioEffectsManager.SetNoiseFloor(0f);
                GainParam = DefaultGain;
                VolumeParam = DefaultVolume;
                break;
            case Calibration.Calibrated:
                GainParam = CalibratedGain;
                VolumeParam = CalibratedVolume;
                break;
        }
    }

    public virtual void AdjustVolume(float relativeVolume)
    {
        RelativeVolume = relativeVolume;
        // Squaring gives finer control near the bottom: with range 0–1, a slider at 0.5 sets 0.25.
        VolumeParam.UpdateValue(relativeVolume * relativeVolume);
        // A ramp thread starts only if the target differs from the live volume at four decimals
        // and no ramp is running; while a ramp runs, the new target is picked up when it finishes
        // its current pass.
        if (GetFormattedString(VolumeParam.CurrentValue) != GetFormattedString(AudioEffectsManager.Volume) && !isAdjustingVolume)
        {
            VolumeAdjustThread = new System.Threading.Thread(RampVolumeToCurrentTarget);
            VolumeAdjustThread.Start();
        }
    }

    private static string GetFormattedString(float value)
    {
        // Rounding to four decimals lets tiny float differences count as equal in the volume
        // comparisons.
        return value.ToString("#.####");
    }

    public void AdjustGain(float relativeGain)
    {
        RelativeGain = relativeGain;
        GainParam.UpdateValue(relativeGain * relativeGain);
        // Gain is applied at once with no ramp, unlike volume.
        SetGain(GainParam.CurrentValue);
    }

    private PresetParameter CalibratedGain;
    private PresetParameter TubeAmpLPRange;
    private PresetParameter CalibratedVolume;
    private PresetParameter TubeAmpHPRange;

    /// <summary>
    /// Upward moves take 40 equal steps with a 1 ms sleep before each, e.g. 0.2 to 0.6 adds 0.01
    /// forty times; downward moves jump straight to the target. Each pass ends by rereading the
    /// target, and the loop repeats until the live volume matches it at four decimals.
    /// </summary>
    private void RampVolume(float value)
    {
        isAdjustingVolume = true;
        do
        {
            if (value > AudioEffectsManager.Volume)
            {
                float step = Mathf.Abs(AudioEffectsManager.Volume - value) / 40f;
                for (int i = 0; i < 40; i++)
                {
                    System.Threading.Thread.Sleep(1);
                    AudioEffectsManager.Volume += step;
                }
            }
            else
            {
                AudioEffectsManager.Volume = value;
            }

            // Rereading here lets AdjustVolume calls made during a ramp take effect without
            // another thread.
            value = VolumeParam.CurrentValue;
        }
        while (GetFormattedString(value) != GetFormattedString(AudioEffectsManager.Volume));

        isAdjustingVolume = false;
    }

    /// <summary>
    /// Drops volume and gain to a near-zero level, then applies this preset's stored cutoffs and
    /// turns the tube amp off; it reads both tube-amp ranges directly, so a preset reaching this
    /// base method needs both set.
    /// </summary>
    public virtual void SetPreset()
    {
        AudioEffectsManager.Volume = 0.001f;
        AudioEffectsManager.Gain = 0.001f;
        AudioEffectsManager.TubeAmplifierLPFreq = TubeAmpLPRange.CurrentValue;
        AudioEffectsManager.TubeAmplifierHPFreq = TubeAmpHPRange.CurrentValue;
        AudioEffectsManager.EnableTubeAmp(false);
    }

    public void AdjustTubeAmpHighPassFrequency(float relativeFrequency)
    {
        if (TubeAmpHPRange == null)
        {
            return;
        }

        // Unlike gain and volume, the cutoff input is not squared, so the mapping stays linear.
        TubeAmpHPRange.UpdateValue(relativeFrequency);
        AudioEffectsManager.TubeAmplifierHPFreq = TubeAmpHPRange.CurrentValue;
    }

    public void AdjustTubeAmpLowPassFrequency(float relativeFrequency)
    {
        if (TubeAmpLPRange == null)
        {
            return;
        }

        TubeAmpLPRange.UpdateValue(relativeFrequency);
        AudioEffectsManager.TubeAmplifierLPFreq = TubeAmpLPRange.CurrentValue;
    }

    private void RampVolumeToCurrentTarget()
    {
        RampVolume(VolumeParam.CurrentValue);
    }
}

public class AmpPresetManager
{
    private PresetEnum currentPreset;
    private Calibration ExerciseSyntheticTone;

    /// <summary>
    /// The CurrentPresetEnum setter looks up this dictionary, so any enum value without an entry
    /// throws KeyNotFoundException.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<PresetEnum, AmpPreset> presets = new System.Collections.Generic.Dictionary<PresetEnum, AmpPreset>
    {
        { PresetEnum.Feedthrough, new Feedthrough() },
        { PresetEnum.CleanTube, new PopMenu() },
        { PresetEnum.Rock, new RockMenu() },
        { PresetEnum.Cowboy, new Cowboy() }
    };

    /// <summary>
    /// Effects are initialized before Feedthrough is selected; SetPreset is not called here.
    /// </summary>
    public AmpPresetManager()
    {
        AudioEffectsManager.Init();
        CurrentPresetEnum = PresetEnum.Feedthrough;
    }

    public AmpPreset CurrentPreset { get; private set; }

    public PresetEnum CurrentPresetEnum
    {
        get
        {
            return currentPreset;
        }

        private set
        {
            currentPreset = value;
            // Keeps CurrentPreset in step with the enum so both always name the same preset.
            CurrentPreset = presets[currentPreset];
        }
    }

    public void SetParameterMode(Calibration mode)
    {
        // Stored so NextPreset and PreviousPreset can apply the same mode to the newly selected
        // preset.
        ExerciseSyntheticTone = mode;
        CurrentPreset.SetParam(mode);
    }

    private int NumberOfPresets
    {
        get { return presets.Count; }
    }

    public bool IsFirstPreset
    {
        get { return CurrentPresetEnum == PresetEnum.Feedthrough; }
    }

    public bool IsLastPreset
    {
        // The enum value numerically equal to the preset count minus one counts as last; with four
        // presets that is value 3.
        get { return CurrentPresetEnum == (PresetEnum) (NumberOfPresets - 1); }
    }

    public void SetInputMonitoring(bool enabled)
    {
        if (AudioEngine.Instance == null || !AudioEffectsManager.Initialized)
        {
            return;
        }

        AudioEngine.Instance.InputMonitoringEnabled = enabled;
    }

    public void SetCurrentPresetValues()
    {
        // Saves the outgoing preset's slider positions, before squaring, under keys specific to
        // instrument and preset.
        UnityEngine.PlayerPrefs.SetFloat(GetVolumePrefsKey(), CurrentPreset.RelativeVolume);
        UnityEngine.PlayerPrefs.SetFloat(GetGainPrefsKey(), CurrentPreset.RelativeGain);
    }

    /// <summary>
    /// Unlike NextPreset and PreviousPreset, this neither saves the previous preset's values nor
    /// applies the stored calibration mode.
    /// </summary>
    public void SetParameters(PresetEnum preset)
    {
        CurrentPresetEnum = preset;
        CurrentPreset.SetPreset();
    }

    public void NextPreset()
    {
        SetCurrentPresetValues();
        // Stepping beyond the range reaches a value with no dictionary entry and the setter
        // throws; IsFirstPreset and IsLastPreset expose the bounds.
        CurrentPresetEnum += 1;
        CurrentPreset.SetParam(ExerciseSyntheticTone);
        CurrentPreset.SetPreset();
    }

    public void PreviousPreset()
    {
        SetCurrentPresetValues();
        CurrentPresetEnum -= 1;
        CurrentPreset.SetParam(ExerciseSyntheticTone);
        CurrentPreset.SetPreset();
    }

    public string GetGainPrefsKey()
    {
        return GetPresetSpecificPrefsString("_gain");
    }

    public string GetVolumePrefsKey()
    {
        return GetPresetSpecificPrefsString("_volume");
    }

    private string GetPresetSpecificPrefsString(string suffix)
    {
        // The key is the lower-cased instrument display name, then the enum name, then the suffix,
        // e.g. ending in "Rock_volume".
        return InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower() + CurrentPresetEnum + suffix;
    }
}
