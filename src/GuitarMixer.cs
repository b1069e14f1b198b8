/*
 * Drives a guitar mixer panel on top of MixerBase: four knobs feed volume, gain and the two filter
 * frequencies into the shared MixerConfiguration, and two buttons step through effect presets.
 * Start links each knob both ways. User turns pass through OnSliderChanged into the configuration,
 * and configuration changes flow back into the knob visuals through subscriptions tied to this
 * object's lifetime. Muting turns the volume and gain knobs red, and a preset change saves the
 * preset being left before loading the next one.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller used to extend/override MixerBase functionalities.
/// </summary>
public class GuitarMixer : MixerBase
{
    #region Private Serialized Fields

    [Header("Knobs")]
    [SerializeField]
    private MixerKnob volumeKnob;

    [SerializeField]
    private MixerKnob gainKnob;

    [SerializeField]
    private MixerKnob hpFreqKnob;

    [SerializeField]
    private MixerKnob lpFreqKnob;

    [SerializeField]
    [Header("Buttons")]
    private Button nextPresetButton;

    [SerializeField]
    private Button previousPresetButton;

    [SerializeField]
    private Switch muteOnFeedback;

    #endregion

    #region Properties

    public override Slider VolumeSlider { get { return volumeKnob.Slider; } }

    public Slider GainSlider { get { return gainKnob.Slider; } }

    public Button NextPresetButton { get { return nextPresetButton; } }

    public Button PreviousPresetButton { get { return previousPresetButton; } }
    
    public Switch MuteOnFeedbackSwitch { get { return muteOnFeedback; } }

    #endregion

    #region MonoBehaviour Methods

    private void Start()
    {
        InstrumentMixerAnalytics.InstrumentMixerOpened();
        // Each listener ignores the passed value and reads the slider again, because
        // OnSliderChanged also unmutes, recolors and reports analytics before returning the value
        // that is stored in configuration.
        volumeKnob.Slider.onValueChanged.AddListener(x => MixerConfiguration.Volume.Value = OnSliderChanged(volumeKnob.Slider));
        gainKnob.Slider.onValueChanged.AddListener(x => MixerConfiguration.Gain.Value = OnSliderChanged(gainKnob.Slider));
        hpFreqKnob.Slider.onValueChanged.AddListener(x => MixerConfiguration.HpFreq.Value = OnSliderChanged(hpFreqKnob.Slider));
        lpFreqKnob.Slider.onValueChanged.AddListener(x => MixerConfiguration.LpFreq.Value = OnSliderChanged(lpFreqKnob.Slider));

        // Seeds the volume and gain knobs from configuration before the subscriptions below are
        // added.
        InitializeKnobValues();

        muteOnFeedback.Value = MixerConfiguration.MuteOnFeedback;
        muteOnFeedback.OnValueChanged.AddListener(OnMuteOnFeedbackToggled);

        // A mixer opened while already muted starts red; mutes that happen later are caught by the
        // Muted subscription.
        if (MixerConfiguration.Muted.Value)
        {
            ColorizeControls(Colors.Red);
        }

        if (MixerConfiguration.GuitarEffectsEnabled && !MixerConfiguration.InputCalibrated)
        {
            SuggestInputCalibration();
        }

        // UpdateValue sets Slider.value, which in Unity raises onValueChanged when the value
        // differs, so a configuration change also passes back through OnSliderChanged.
        MixerConfiguration.Volume.Subscribe(volumeKnob.UpdateValue).AddTo(this);
        MixerConfiguration.Gain.Subscribe(gainKnob.UpdateValue).AddTo(this);
        MixerConfiguration.HpFreq.Subscribe(hpFreqKnob.UpdateValue).AddTo(this);
        MixerConfiguration.LpFreq.Subscribe(lpFreqKnob.UpdateValue).AddTo(this);
        MixerConfiguration.Muted.Subscribe(value =>
        {
            // Only muting recolors here; normal colors return in OnSliderChanged once a slider
            // moves above zero.
            if (value) ColorizeControls(Colors.Red);
        }).AddTo(this);

        AdvancedOptionsButton.gameObject.SetActive(DebugMode);

        UpdateUI();
    }

    protected override void OnDestroy()
    {
        // Listeners are cleared before the base OnDestroy saves the preset and detaches gesture
        // handling.
        muteOnFeedback.OnValueChanged.RemoveAllListeners();
        
        base.OnDestroy();
    }

    #endregion

    #region Public Methods

    public override void InitializeKnobValues()
    {
        if (volumeKnob.Slider != null) volumeKnob.UpdateValue(MixerConfiguration.Volume.Value);
        if (gainKnob.Slider != null) gainKnob.UpdateValue(MixerConfiguration.Gain.Value);
    }

    public override void ColorizeControls(Color? knobColor = null)
    {
        volumeKnob.FadeColor(knobColor);
        gainKnob.FadeColor(knobColor);
    }

    public override void LockControls(bool lockStatus)
    {
        volumeKnob.Slider.enabled = !lockStatus;
        gainKnob.Slider.enabled = !lockStatus;
        nextPresetButton.interactable = !lockStatus;
        previousPresetButton.interactable = !lockStatus;
    }

    public void OnMuteOnFeedbackToggled(bool isOn)
    {
        if (MixerConfiguration != null) MixerConfiguration.MuteOnFeedback = isOn;
    }

    public void OnNextPresetButtonClick()
    {
        // Stepping forward is allowed only while guitar effects are enabled.
        if (!MixerConfiguration.GuitarEffectsEnabled)
        {
            return;
        }

        ColorizeControls();
        // Saving first stores the current knob settings under the preset being left; the index
        // then moves, and the new preset's settings load before the label and buttons refresh.
        SaveConfiguration();
        MixerConfiguration.EffectPresetController.IncrementIndex();

        MixerConfiguration.LoadPresetUserSettings(false);
        UpdateUI();
    }

    public void OnPreviousPresetButtonClick()
    {
        ColorizeControls();
        SaveConfiguration();
        MixerConfiguration.EffectPresetController.DecrementIndex();

        MixerConfiguration.LoadPresetUserSettings(false);
        UpdateUI();
    }


    #endregion

    #region Private Methods

    private void UpdateUI()
    {
        MixerInstrumentLabel.text = MixerConfiguration.EffectPresetController.CurrentPreset.PresetName;

        // Each button shows only when it has a preset to move to.
        nextPresetButton.gameObject.SetActive(!MixerConfiguration.EffectPresetController.IsLastPreset);
        previousPresetButton.gameObject.SetActive(!MixerConfiguration.EffectPresetController.IsFirstPreset);
    }

    #endregion
}
