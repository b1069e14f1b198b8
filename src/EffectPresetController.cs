using System.Collections.Generic;

/// <summary>
/// Holds one preset object of each kind for an instrument (guitar: the four amps; voice: the
/// vocal mixer), the one selected and the calibration it works in. Each preset keeps its slider state
/// while another one is selected. Its saved levels live in PlayerPrefs under keys built from the
/// instrument and the preset name.
/// </summary>
public class EffectPresetController
{
    private const string VolumeKeySnippet = "_volume";
    private const string GainKeySnippet = "_gain";

    private readonly Instrument instrument;
    private readonly List<PresetEnum> order = new List<PresetEnum>();
    private readonly Dictionary<PresetEnum, AmpPreset> presets = new Dictionary<PresetEnum, AmpPreset>();
    private int index;
    private Calibration calibration = Calibration.Default;

    public EffectPresetController(ProfileManager profileManager, Instrument instrument)
    {
        this.instrument = instrument;
        // The presets drive the instrument's native effects, made here (the voice's reverb, the guitar's amp).
        if (instrument == Instrument.Voice)
        {
            Add(PresetEnum.FeedthroughReverb, new VocalMixerAudioEffectPreset());
            AudioEffectsManager.InitVoiceEffects();
        }
        else
        {
            Add(PresetEnum.Feedthrough, new Feedthrough());
            Add(PresetEnum.CleanTube, new PopMenu());
            Add(PresetEnum.Rock, new RockMenu());
            Add(PresetEnum.Cowboy, new Cowboy());
            AudioEffectsManager.InitGuitarEffects();
        }
    }

    public AmpPreset CurrentPreset
    {
        get { return presets[order[index]]; }
    }

    public PresetEnum CurrentPresetEnum
    {
        get { return order[index]; }
    }

    public bool IsFirstPreset
    {
        get { return index == 0; }
    }

    public bool IsLastPreset
    {
        get { return index == order.Count - 1; }
    }

    /// <summary>True after the user moved a knob of the current preset since it was last saved.</summary>
    public bool IsModified { get; private set; }

    /// <summary>
    /// A preset this instrument does not have leaves the selection unchanged.
    /// </summary>
    public void SelectPreset(PresetEnum preset)
    {
        int found = order.IndexOf(preset);
        if (found >= 0)
        {
            Select(found);
        }
    }

    public void IncrementIndex()
    {
        if (!IsLastPreset)
        {
            Select(index + 1);
        }
    }

    public void DecrementIndex()
    {
        if (!IsFirstPreset)
        {
            Select(index - 1);
        }
    }

    /// <summary>
    /// Switches the presets to the given ranges only when they are not in them already.
    /// </summary>
    public void SetCalibratedIfNecessary(Calibration value)
    {
        if (calibration == value)
        {
            return;
        }

        calibration = value;
        CurrentPreset.SetCalibration(calibration);
    }

    /// <summary>Effects are heard while the engine routes the input through them.</summary>
    public void EnableEffects(bool enable)
    {
        if (AudioEngine.Instance != null)
        {
            AudioEngine.Instance.InputMonitoringEnabled = enable;
        }
    }

    /// <summary>The PlayerPrefs key of the current preset's volume, e.g. "guitar" + "Rock" + "_volume".</summary>
    public string GetCurrentPreset()
    {
        return KeyPrefix() + VolumeKeySnippet;
    }

    /// <summary>The PlayerPrefs key of the current preset's gain.</summary>
    public string GetCurrentPresetGain()
    {
        return KeyPrefix() + GainKeySnippet;
    }

    public void TriggerPresetChanged(bool modified)
    {
        IsModified = modified;
    }

    /// <summary>After a save the current preset counts as unmodified again.</summary>
    public void ResetSettingsToDefaults()
    {
        IsModified = false;
    }

    private void Add(PresetEnum preset, AmpPreset value)
    {
        order.Add(preset);
        presets.Add(preset, value);
    }

    private void Select(int newIndex)
    {
        index = newIndex;
        IsModified = false;
        CurrentPreset.SetCalibration(calibration);
    }

    private string KeyPrefix()
    {
        return InstrumentEx.DisplayString(instrument).ToLower() + CurrentPresetEnum;
    }
}
