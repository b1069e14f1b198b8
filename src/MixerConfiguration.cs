/*
 * Holds the mixer state as reactive Volume, Gain, filter and Muted values, and sends each change
 * either to the synth (piano) or to the current preset of an EffectPresetController (guitar and
 * voice). Saved settings live in PlayerPrefs under lowercased keys built from the instrument's
 * display name, and under per-preset keys that the controller supplies. One of InitializeGuitar,
 * InitializePiano or InitializeVoice must run first, because it sets those keys and, for guitar
 * and voice, creates the controller. LoadPresetUserSettings and SaveCurrentPreset dereference that
 * controller for non-piano instruments. EnableAudioEffects then switches preset processing on or
 * off and tracks the result in GuitarEffectsEnabled.
 */
using System;
using UniRx;
using UnityEngine;

public class MixerConfiguration : IMixerConfiguration
{
    /// <summary>
    /// Only the presence of this key matters. The stored value 0 is never read.
    /// </summary>
    private const string TutorialTestKey = "FirstTimeTutorial";
    private const string VolumeNameSnippet = "_volume";
    private const string GainNameSnippet = "_gain";
    private const string PresetNameSnippet = "_preset";
    /// <summary>
    /// When effects are enabled with allowMuting, a volume whose magnitude is below this counts as
    /// muted and is replaced by GuitarDefaultVolume.
    /// </summary>
    private const float GuitarDefaultVolumeThreshold = 0.001f;
    private const float GuitarDefaultVolume = 0.5f;

    private readonly PlayerSynthProxy playerSynthProxy;
    private readonly FeedbackDetector feedbackDetector;
    private ProfileManager profileManager;
    private int currentPresetIndex;
    /// <summary>
    /// Set from the instrument name by SetInstrumentString. For non-piano instruments,
    /// LoadPresetUserSettings overwrites VolumeKey and GainKey with keys taken from the current
    /// preset, so each preset keeps its own saved levels.
    /// </summary>
    private string VolumeKey;
    private string GainKey;
    private string PresetKey;
    /// <summary>
    /// Starts false and is only ever OR-ed to true, so once a filter moves while effects are on,
    /// every later filter change reaches the preset.
    /// </summary>
    private bool userAdjustedPreset;
    private readonly UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();
    private readonly PlayerPref<bool> muteOnFeedback = new PlayerPref<bool>("MuteOnFeedback", true);

    public MixerConfiguration(
        PlayerSynthProxy playerSynthProxy,
        FeedbackDetector feedbackDetector,
        ProfileManager profileManager)
    {
        muteOnFeedback.SaveAfterSet = true;

        this.playerSynthProxy = playerSynthProxy;
        this.feedbackDetector = feedbackDetector;
        this.profileManager = profileManager;

        // The detector starts in the state that was last saved, which is true when nothing was
        // saved.
        feedbackDetector.Enabled = muteOnFeedback.Value;

        Muted = new ReactiveProperty<bool>(false);
        Volume = new ReactiveProperty<float>(1f);
        Gain = new ReactiveProperty<float>(1f);
        HpFreq = new ReactiveProperty<float>(0f);
        LpFreq = new ReactiveProperty<float>(0f);

        // A UniRx ReactiveProperty pushes its current value on Subscribe, so each handler runs
        // once here with the defaults. The controller is still null at this point, so only the
        // piano volume path does anything.
        Volume.Subscribe(_ => OnVolumeChanged()).AddTo(disposables);
        Gain.Subscribe(_ => OnGainChanged()).AddTo(disposables);
        // A filter moved while effects are on marks the preset as adjusted, so filter changes apply.
        HpFreq.Subscribe(_ => { userAdjustedPreset |= GuitarEffectsEnabled; OnHighPassChanged(); }).AddTo(disposables);
        LpFreq.Subscribe(_ => { userAdjustedPreset |= GuitarEffectsEnabled; OnLowPassChanged(); }).AddTo(disposables);
    }

    public static bool FirstTimeTutorial
    {
        get
        {
            // Reading has a side effect: the first read writes the key and returns true, and every
            // later read returns false.
            if (PlayerPrefs.HasKey(TutorialTestKey))
            {
                return false;
            }

            PlayerPrefs.SetInt(TutorialTestKey, 0);
            return true;
        }
    }

    public bool IsMixerEnabled { get; set; }

    public bool IsFxVolumeControlPanelEnabled
    {
        // Mirrors MixerController.IsFxVolumeControlPanelEnabled but gates on IsMixerEnabled, which
        // the controller sets in OnEnable and clears in OnDisable.
        get { return IsMixerEnabled && (!PlatformDefines.Mobile || MixerController.MobileDeviceHasExternalInput()); }
    }

    public bool IsAudioInputEffectsEnabled { get; set; }
    public bool EffectsAudible { get; set; }

    public bool AndroidDeviceHasHighLatency { get; set; }

    public EffectPresetController EffectPresetController { get; private set; }

    public bool GuitarEffectsEnabled { get; private set; }

    public ReactiveProperty<bool> Muted { get; set; }
    public ReactiveProperty<float> Volume { get; set; }
    public ReactiveProperty<float> Gain { get; set; }
    public ReactiveProperty<float> HpFreq { get; set; }
    public ReactiveProperty<float> LpFreq { get; set; }

    public bool MuteOnFeedback
    {
        get { return muteOnFeedback.Value; }
        set
        {
            // The detector is switched before the persisted value changes, so detection follows
            // the setting at once.
            feedbackDetector.Enabled = value;
            muteOnFeedback.Value = value;
        }
    }

    public bool InputCalibrated
    {
        get
        {
            // Piano is synthesized from MIDI and needs no input calibration.
            return ProfileManager.CurrentInstrument == Instrument.Piano ||
                   PrivarenSettings.HasCalibratedInput;
        }
    }

    public bool IsForSynthesizedInstrument
    {
        get { return ProfileManager.CurrentInstrument == Instrument.Piano; }
    }

    public void SetInstrumentString()
    {
        // If the display string were "Guitar", the keys would be "guitar_volume", "guitar_gain"
        // and "guitar_preset".
        string instrumentName = InstrumentEx.DisplayString(ProfileManager.CurrentInstrument);
        VolumeKey = instrumentName.ToLower() + VolumeNameSnippet;
        GainKey = instrumentName.ToLower() + GainNameSnippet;
        PresetKey = instrumentName.ToLower() + PresetNameSnippet;
    }

    public void InitializeGuitar()
    {
        SetInstrumentString();

        // The controller is created once and reused by later guitar or voice initializations.
        // Seeding Volume and Gain makes their subscriptions push the preset's relative values
        // straight back to that preset.
        if (EffectPresetController == null)
        {
            EffectPresetController = new EffectPresetController(profileManager, Instrument.Guitar);
            Volume.Value = EffectPresetController.CurrentPreset.RelativeVolume;
            Gain.Value = EffectPresetController.CurrentPreset.RelativeGain;
        }

        InitializeGuitarPreset();
    }

    public void InitializePiano()
    {
        SetInstrumentString();

        // The piano branch of LoadPresetUserSettings never touches the controller, so none is
        // created here.
        LoadPresetUserSettings(false);

        GuitarEffectsEnabled = false;
    }

    public void InitializeVoice()
    {
        SetInstrumentString();

        if (EffectPresetController == null)
        {
            EffectPresetController = new EffectPresetController(profileManager, Instrument.Voice);

            Volume.Value = EffectPresetController.CurrentPreset.RelativeVolume;
            Gain.Value = EffectPresetController.CurrentPreset.RelativeGain;
        }

        // Voice ignores the saved preset name and always starts on FeedthroughReverb.
        ToggleFeedthroughReverbPreset();
    }

    private void InitializeGuitarPreset()
    {
        SetInputGainNoiseFloorVariables();

        // The preset must be selected before loading, because LoadPresetUserSettings takes its
        // keys from the current preset.
        SetupApplyPreset();
        LoadPresetUserSettings(false);
    }

    private void ToggleFeedthroughReverbPreset()
    {
        SetInputGainNoiseFloorVariables();

        EffectPresetController.SelectPreset(PresetEnum.FeedthroughReverb);

        LoadPresetUserSettings(false);
    }

    /// <summary>
    /// Pushes the current volume, gain and filter values to the synth or the current preset again
    /// (the mixer page does it once a frame after its knobs moved).
    /// </summary>
    public void Apply()
    {
        OnVolumeChanged();
        OnGainChanged();
        OnHighPassChanged();
        OnLowPassChanged();
    }

    private void OnVolumeChanged()
    {
        // Piano volume goes only to the synth. Gain has no piano path.
        if (IsForSynthesizedInstrument)
        {
            playerSynthProxy.DoWithSynth(synth => synth.SetVolume(Volume.Value));
            return;
        }

        if (EffectPresetController != null)
        {
            EffectPresetController.CurrentPreset.AdjustVolume(Volume.Value);
        }
    }

    private void OnGainChanged()
    {
        if (EffectPresetController != null)
        {
            EffectPresetController.CurrentPreset.AdjustGain(Gain.Value);
        }
    }

    private void OnHighPassChanged()
    {
        // Filter values are held back until userAdjustedPreset is set, so the preset's own filters
        // stay in place until the user moves one.
        if (EffectPresetController != null && userAdjustedPreset)
        {
            EffectPresetController.CurrentPreset.AdjustHighpass(HpFreq.Value);
        }
    }

    private void OnLowPassChanged()
    {
        if (EffectPresetController != null && userAdjustedPreset)
        {
            EffectPresetController.CurrentPreset.AdjustLowpass(LpFreq.Value);
        }
    }

    private float GetSavedUserSetting(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetFloat(key);
        }

        // A missing key gives 1 for piano but 0 for other instruments, so a guitar preset that was
        // never saved loads at volume 0 and EffectsAudible becomes false.
        return IsForSynthesizedInstrument ? 1f : 0f;
    }

    private string GetSavedUserSettingString(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key);
        }

        return PresetEnum.Feedthrough.ToString();
    }

    public void EnableAudioEffects(bool enable, bool allowMuting = false)
    {   
        // Does nothing for piano, or before guitar or voice initialization has created the
        // controller.
        if (EffectPresetController == null)
        {
            return;
        }

        if (enable)
        {
            if (InputCalibrated)
            {
                EffectPresetController.SetCalibratedIfNecessary(Calibration.Calibrated);
            }
            else
            {
                // The suggestion only appears if the mixer page is currently open. Either way, the
                // default calibration is applied.
                if (MenuPage<MixerMenuPage>.Instance != null)
                {
                    MenuPage<MixerMenuPage>.Instance.SuggestInputCalibration();
                }

                EffectPresetController.SetCalibratedIfNecessary(Calibration.Default);
            }

            // Calling enable while effects are already on only refreshes the calibration. The
            // preset and saved levels are not reloaded.
            if (GuitarEffectsEnabled == false)
            {
                EffectPresetController.CurrentPreset.SetPreset();
                LoadPresetUserSettings();

                // For example, with a saved volume of 0 and allowMuting true, both volume and gain
                // become 0.5 before effects switch on.
                if (allowMuting && Mathf.Abs(Volume.Value) < GuitarDefaultVolumeThreshold)
                {
                    Volume.Value = GuitarDefaultVolume;
                    Gain.Value = GuitarDefaultVolume;
                }

                EffectPresetController.EnableEffects(true);

                GuitarEffectsEnabled = true;
            }
        }
        else
        {
            EffectPresetController.EnableEffects(false);

            GuitarEffectsEnabled = false;
        }
    }

    private void SetupApplyPreset()
    {
        var savedPreset = GetSavedUserSettingString(PresetKey);
        var parsedPreset = PresetEnum.Feedthrough;
        var names = Enum.GetNames(typeof(PresetEnum));

        // The saved string is checked against the enum names first, because Enum.Parse throws on
        // an unknown name. Any unmatched value keeps Feedthrough.
        foreach (var name in names)
        {
            if (name == savedPreset)
            {
                parsedPreset = (PresetEnum)Enum.Parse(typeof(PresetEnum), savedPreset);
                break;
            }
        }

        EffectPresetController.SelectPreset(parsedPreset);
    }

    public void LoadPresetUserSettings(bool revertPreset = false)
    {
        // Non-piano instruments need a non-null controller here, since the keys come from its
        // current preset.
        if (ProfileManager.CurrentInstrument == Instrument.Piano)
        {
            VolumeKey = InstrumentEx.DisplayString(ProfileManager.CurrentInstrument).ToLower() + VolumeNameSnippet;
        }
        else
        {
            VolumeKey = EffectPresetController.GetCurrentPreset();
            GainKey = EffectPresetController.GetCurrentPresetGain();

            Gain.Value = GetSavedUserSetting(GainKey);
        }

        // ReactiveProperty only notifies on a changed value, so the explicit OnVolumeChanged and
        // OnGainChanged calls below push the loaded levels even when they equal the current ones.
        Volume.Value = GetSavedUserSetting(VolumeKey);
        // Only volume decides audibility. A gain of 0 with a positive volume still counts as
        // audible.
        EffectsAudible = Volume.Value > 0;

        OnVolumeChanged();
        OnGainChanged();

        currentPresetIndex++;
    }

    public void SaveCurrentPreset()
    {
        if (ProfileManager.CurrentInstrument != Instrument.Piano)
        {
            // For guitar and voice, only the preset name is stored here, and the controller's
            // settings are then reset to defaults.
            PlayerPrefs.SetString(PresetKey, EffectPresetController.CurrentPresetEnum.ToString());
            EffectPresetController.ResetSettingsToDefaults();
        }
        else
        {
            // Piano stores just its volume under VolumeKey.
            SaveInstrumentSettings();
        }
    }

    private void SaveInstrumentSettings()
    {
        PlayerPrefs.SetFloat(VolumeKey, Volume.Value);
    }

    public void Mute()
    {
        // Setting the properties pushes the zeros to the synth or the preset before saving. For
        // piano, the saved volume becomes 0, so the next load restores 0.
        Volume.Value = 0f;
        Gain.Value = 0f;

        SaveCurrentPreset();

        if (EffectPresetController != null)
        {
            EffectPresetController.EnableEffects(false);
        }

        Muted.Value = true;
    }

    /// <summary>
    /// While the input calibration panel is up, calibration is off: the input passes at unity gain
    /// with no noise floor. Enabled again, the calibrated gain and noise floor apply when the input
    /// is calibrated.
    /// </summary>
    public void SetInputCalibration(bool enabled, bool calibrated)
    {
        if (enabled && calibrated)
        {
            AudioEffectsManager.SetInputGain(PrivarenSettings.UserInputGain);
            AudioEffectsManager.SetNoiseFloor(PrivarenSettings.UserInputNoiseFloor);
        }
        else
        {
            AudioEffectsManager.SetInputGain(1f);
            AudioEffectsManager.SetNoiseFloor(0f);
        }
    }

    private void SetInputGainNoiseFloorVariables()
    {
        // Same effect as SetInputCalibration(true, InputCalibrated).
        if (InputCalibrated)
        {
            AudioEffectsManager.SetInputGain(PrivarenSettings.UserInputGain);
            AudioEffectsManager.SetNoiseFloor(PrivarenSettings.UserInputNoiseFloor);
        }
        else
        {
            AudioEffectsManager.SetInputGain(1f);
            AudioEffectsManager.SetNoiseFloor(0f);
        }
    }

    public string GetCurrentPresetEnumString()
    {
        // These strings feed the mixer analytics in MixerController. Piano and disabled effects
        // get fixed labels instead of a preset name.
        if (IsForSynthesizedInstrument)
        {
            return "Piano";
        }

        if (!GuitarEffectsEnabled)
        {
            return "NoPreset";
        }

        return EffectPresetController.CurrentPresetEnum.ToString();
    }
}
