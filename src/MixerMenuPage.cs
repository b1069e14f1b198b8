#pragma warning disable 0618

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/**
 * The menu page containing the drum sampler and guitar amp.
 */
public class MixerMenuPage : SimpleMenuPage<MixerMenuPage>
{
    /**
     * The configuration.
     */
    private MixerConfiguration configuration;

    [Header("Mixer Items")]

    /**
     * The panel showing up when a calibration is supposed to be done.
     */
    public InputCalibrationPanel InputCalibrationPanel;

    /**
     * Houses all the elements that make up the mixer. Used for hiding all of them.
     */
    public GameObject MixerPanel;

    /**
    * Coroutine for fading between mute on/off.
    */
    private IEnumerator fadeControlColorCr;

    public RectTransform GainKnob;
    public RectTransform VolumeKnob;
    public RectTransform VolumeKnobBlackDot;
    public RectTransform GainKnobBlackDot;
    public Button NextPresetButton;
    public Button PreviousPresetButton;
    public GameObject CalibrateButton;
    public GameObject HintBubble;
    public Text MixerInstrumentLabel;
    public GameObject AdvancedOptionsPanel;
    public RectTransform AdvancedOptionsButton;
    public RectTransform HPFreqKnobBlackDot;
    public GameObject TubeHPFreqKnob;
    public RectTransform LPFreqKnobBlackDot;
    public GameObject TubeLPFreqKnob;
    public GameObject DebugText;
    public Image VolumeCenterFill;
    public Image GainCenterFill;
    public Image VolumeFill;
    public Image GainFill;
    public Image VolumeRimBackground;
    public Image GainRimBackground;
    public Image ClippingBulb;
    public Slider VolumeSlider;
    public Slider GainSlider;
    public Slider HpFreqSlider;
    public Slider LpFreqSlider;
    public Switch MuteOnFeedback;

    /**
    * Colors for after the amp is muted. Stores the colors of the mixer UI elements before they were changed when mute turns on, then transitions between those colors and the
    * muted colors.
    */
    private Color volumeRimColorForeground;
    private Color volumeRimColorBackground;
    private Color gainRimColorForeground;
    private Color gainRimColorBackground;
    private Color volumeCenterColor;
    private Color gainCenterColor;
    public static Color GraySolid = new Color32(113, 116, 119, 255);

    /**
    * Once a slider is changed, this goes to true and tells Update to refresh the UI.
    */
    private bool valuesChanged;

    /** Volume knob blackDot angle. */
    private float volBlackDotAngle;

    /** Gain knob blackDot angle. */
    private float gainBlackDotAngle;

    /** lengths of light showing knob points */
    private const float VolLength = 50;
    private const float GainLength = 25;

    /** Angle of zero on knobs */
    private const float AngleMin = 35;
    private const float AngleMinFill = 28;

    /** Freq angle range of knob */
    private float angleRange;

    /** Info bubble */
    private bool buttonShowing;

    /** calibration panel showing */
    private bool calibrationPanelOn;

    /* number of times user has changed presets since app load */
    private int numPresetChanges;

    /** Level measured by FFT and sent by LibPdIosInterface. */
    private float inputLevel;
    /** Clipping flag and time of last clip. */
    private bool clipping;
    private float lastClipTime;

    /** Debug Mode flag for showing certain hacky devmode elements. */
    private bool debugMode;

    protected override void Open()
    {
        // The page refuses to open when the mixer controller is disabled or the Android device
        // reports high latency. It shows a one-button popup and closes itself instead of calling
        // base.Open.
        if (!MixerController.Instance.enabled || MixerController.Instance.Configuration.AndroidDeviceHasHighLatency)
        {
            GenericChoicePopup.Show("Amp disabled", "Your device isn’t fast enough to run virtual amp - to hear your electric guitar you " +
                "can play with one headphone off or try another device.", new[] { "OK" }, null, false);
            base.Close();
        }
        else
        {
            base.Open();
        }
    }

    protected override void Close()
    {
        // Leaving with the calibration panel up runs the same toggle as the button. Calibration is
        // switched back on and the volume and gain sliders are unlocked before the configuration
        // is saved.
        if (calibrationPanelOn)
        {
            OnCalibrationButtonPress();
        }

        if (configuration != null)
        {
            configuration.SaveCurrentPreset();
        }

        base.Close();
    }

    /**
     * Caches references to the instrument, sets the knobs up, and tells it to update if the settings need it.
     */
    private void Start()
    {
        configuration = MixerController.Instance.Configuration;

        // This gives 290 degrees of sweep. With AngleMin 35, a value of 0 maps to 35°, 0.5 to 180°
        // and 1 to 325°, leaving the 70° gap at the bottom of the knob unused.
        angleRange = 360f - 70f; // Subtract blank space that should be hidden when clipping out front arc of knob 

        // These captured colors are what UncolorizeControls and a null-target FadeColor return to,
        // so they must be read before any colorizing below.
        volumeCenterColor = VolumeCenterFill.color;
        gainCenterColor = GainCenterFill.color;
        volumeRimColorForeground = VolumeFill.color;
        gainRimColorForeground = GainFill.color;
        volumeRimColorBackground = VolumeRimBackground.color;
        gainRimColorBackground = GainRimBackground.color;

        // Each slider writes straight into its configuration value (a reactive property). The
        // listener's argument is ignored and slider.value is read instead.
        VolumeSlider.onValueChanged.AddListener(_ => OnSliderChanged(VolumeSlider, configuration.Volume));
        GainSlider.onValueChanged.AddListener(_ => OnSliderChanged(GainSlider, configuration.Gain));
        HpFreqSlider.onValueChanged.AddListener(_ => OnSliderChanged(HpFreqSlider, configuration.HpFreq));
        LpFreqSlider.onValueChanged.AddListener(_ => OnSliderChanged(LpFreqSlider, configuration.LpFreq));

        // Value is assigned before the listener is attached, so the initial assignment cannot
        // reach OnMuteOnFeedbackToggled.
        MuteOnFeedback.Value = configuration.MuteOnFeedback;
        MuteOnFeedback.OnValueChanged.AddListener(OnMuteOnFeedbackToggled);

        if (configuration.GuitarEffectsEnabled && !configuration.InputCalibrated)
        {
            SuggestInputCalibration();
        }

        // This is for the piano screen which actually pulls double duty as the drum screen too.
        if (ProfileManager.CurrentInstrument == Instrument.Piano)
        {
            NextPresetButton.gameObject.SetActive(false);
            PreviousPresetButton.gameObject.SetActive(false);

            MixerInstrumentLabel.text = InstrumentEx.DisplayString(ProfileManager.CurrentInstrument) + " volume";

            SetPianoKnobs();

            ShowCalibrationButton(false); 
        }

        if (configuration.Muted.Value)
        {
            ColorizeControls(Colors.Red);
        }

        // Forces the first Update to apply the configuration and draw the knobs and preset label
        // from it.
        valuesChanged = true;

        if (MixerConfiguration.FirstTimeTutorial)
        {
            PointingHand.SetActive(true);
            ShowHandTutorial.PlayForward();
        }
    }

    protected override void OnDestroy()
    {
        MuteOnFeedback.OnValueChanged.RemoveAllListeners();
        base.OnDestroy();
    }

    public void OnMuteOnFeedbackToggled(bool value)
    {
        configuration.MuteOnFeedback = value;
    }

    [Header("Tutorial")]
    public GameObject PointingHand;
    public TweenPosition ShowHandTutorial;
    public void TutorialTweenNotification()
    {
        // Called when the hand tween finishes. After the forward leg the tween plays back; after
        // the reverse leg the hand is hidden.
        if(ShowHandTutorial.direction == AnimationOrTween.Direction.Reverse)
            PointingHand.SetActive(false);
        else
            ShowHandTutorial.PlayReverse();
    }

    /**
    * Detects any slider changes, sets valuesChanged to true if something changed. Also uncolorizes controls if colorized.
    * @param Slider The Volume slider.
    * @param Float The Volume float.
    */
    private void OnSliderChanged(Slider slider, UniRx.ReactiveProperty<float> value)
    {
        // Any slider movement cancels mute, but control colors are only restored when the new
        // value is above zero.
        configuration.Muted.Value = false;
        
        if (slider.value > 0.0f)
        {
            UncolorizeControls();
        }

        if (configuration.GuitarEffectsEnabled)
        {
            configuration.EffectPresetController.TriggerPresetChanged(true);
        }
        
        // Audibility is reported for the volume slider only; AnalyticsEffectsEnabled ignores the
        // others.
        AnalyticsEffectsEnabled(slider, (slider.value > 0.0f));
        
        value.Value = slider.value;

        valuesChanged = true;
    }

    public void RefreshUI()
    {
        valuesChanged = true;
    }
    
    public void AnalyticsEffectsEnabled(Slider slider, bool audible)
    {
        // Sliders are told apart by GameObject name, so another slider with the volume slider's
        // name would also pass.
        if (slider.name != VolumeSlider.name)
        {
            return;
        }
        
        // EffectsAudible is only rewritten, and the event only sent, when audibility actually
        // flips. Repeated moves on the same side of zero return early.
        if (audible && !configuration.EffectsAudible)
        {
            configuration.EffectsAudible = true;
        }
        else if (!audible && configuration.EffectsAudible)
        {
            configuration.EffectsAudible = false;
        }
        else
        {
            return;
        }

        // Send event with pre edit preset name plus EffectsAudible
        new InstrumentMixerAnalytics().EffectStateChanged(configuration.GetCurrentPresetEnumString(), configuration.EffectsAudible);
    }

    private void OnEnable()
    {
        // Debug-only widgets follow debugMode each time the page is enabled.
        ClippingBulb.gameObject.SetActive(debugMode);
        AdvancedOptionsButton.gameObject.SetActive(debugMode);
    }

    /**
    * Show large colorful hint bubble and highlight calibrate button.
    */
    public void SuggestInputCalibration()
    {
        ShowHintBubble(true);
        ColorizeCalibrateButton(Color.white);
    }

    /**
    * Goes to the next preset.
    */
    public void NextPresetButtonClick()
    {
        if (!configuration.GuitarEffectsEnabled)
        {
            return;
        }
        
        UncolorizeControls();
        configuration.EffectPresetController.IncrementIndex();

        configuration.LoadPresetUserSettings(false);
        RefreshUI();
    }

    /**
    * Goes to the previous preset.
    */
    public void PreviousPresetButtonClick()
    {
        UncolorizeControls();
        configuration.EffectPresetController.DecrementIndex();

        configuration.LoadPresetUserSettings(false);
        RefreshUI();
    }

    /**
    * Tells the UI to update, usually happens when something is changed.
    */
    private void UpdateUI()
    {
        // Synthesized instruments do not have presets.
        if (!configuration.IsForSynthesizedInstrument)
        {
            MixerInstrumentLabel.text = configuration.EffectPresetController.CurrentPreset.PresetName;

            // Sets buttons inactive if at top or bottom of preset list.
            NextPresetButton.gameObject.SetActive(!configuration.EffectPresetController.IsLastPreset);
            PreviousPresetButton.gameObject.SetActive(!configuration.EffectPresetController.IsFirstPreset);
        }

        UpdateKnobValues();
    }

    /**
    * Assigns knob values to sliders, assigns slider values to knob "fill" images, and assigns rim light values to black dots (for light around knob).
    * 
    */
    private void UpdateKnobValues()
    {
        VolumeSlider.SetValueWithoutNotify(configuration.Volume.Value);
        GainSlider.SetValueWithoutNotify(configuration.Gain.Value);
        HpFreqSlider.SetValueWithoutNotify(configuration.HpFreq.Value);
        LpFreqSlider.SetValueWithoutNotify(configuration.LpFreq.Value);

        VolumeFill.fillAmount = FillAmount(configuration.Volume.Value);
        GainFill.fillAmount = FillAmount(configuration.Gain.Value);

        float volAngle = VolumeToAngle(configuration.Volume.Value);
        float gainAngle = VolumeToAngle(configuration.Gain.Value);
        float hpFreqAngle = VolumeToAngle(configuration.HpFreq.Value);
        float lpFreqAngle = VolumeToAngle(configuration.LpFreq.Value);

        float VolKnob1Pos;
        float VolKnob2Pos;

        float GainKnob1Pos;
        float GainKnob2Pos;

        float HPFreqKnob1Pos;
        float HPFreqKnob2Pos;

        float LPFreqKnob1Pos;
        float LPFreqKnob2Pos;

        // Volume uses the 50-unit track; gain and both frequency dots share the 25-unit one.
        CalculateKnobPosition(out VolKnob1Pos, out VolKnob2Pos, volAngle, VolLength);
        CalculateKnobPosition(out GainKnob1Pos, out GainKnob2Pos, gainAngle, GainLength);
        CalculateKnobPosition(out HPFreqKnob1Pos, out HPFreqKnob2Pos, hpFreqAngle, GainLength);
        CalculateKnobPosition(out LPFreqKnob1Pos, out LPFreqKnob2Pos, lpFreqAngle, GainLength);

        // Update black dot position to myLocation at angle stored in myAngle.
        VolumeKnobBlackDot.SetAnchoredPositionX(VolKnob1Pos);
        VolumeKnobBlackDot.SetAnchoredPositionY(VolKnob2Pos);

        GainKnobBlackDot.SetAnchoredPositionX(GainKnob1Pos);
        GainKnobBlackDot.SetAnchoredPositionY(GainKnob2Pos);

        HPFreqKnobBlackDot.SetAnchoredPositionX(HPFreqKnob1Pos);
        HPFreqKnobBlackDot.SetAnchoredPositionY(HPFreqKnob2Pos);

        LPFreqKnobBlackDot.SetAnchoredPositionX(LPFreqKnob1Pos);
        LPFreqKnobBlackDot.SetAnchoredPositionY(LPFreqKnob2Pos);
    }

    /**
     * Called every frame. Checks if values have changed. Also turns on/off calibration panel if it's selected and
     * updates debug elements during debug mode.
     */
    protected override void Update()
    {
        base.Update();

        // Slider changes during a frame only set the flag. The configuration is applied and the UI
        // redrawn once here, however many changes occurred.
        if (valuesChanged)
        {
            configuration.Apply();
            UpdateUI();
            valuesChanged = false;
        }

        // The panel can be hidden without the calibrate button. Running the button handler then
        // restores calibration, unlocks the controls and fades the colors back.
        if (calibrationPanelOn && !InputCalibrationPanel.isActiveAndEnabled)
        {
            OnCalibrationButtonPress();
        }
        if (debugMode)
        {
            UpdateClippingIndicator();
        }
    }

    private void UpdateClippingIndicator()
    {
        inputLevel = AudioEngine.Instance.InputLevel();
        // Handle clipping indicator logic
        if (inputLevel >= 1f)
        {
            // Input at or above full scale (1) lights the bulb red. It turns gray again once 2
            // seconds of unscaled real time pass with no new clip.
            clipping = true;
            lastClipTime = Time.realtimeSinceStartup;
            ClippingBulb.color = Color.red;
        }
        else if (clipping && (Time.realtimeSinceStartup - lastClipTime) > 2f)
        {
            clipping = false;
            ClippingBulb.color = Color.gray;
        }
    }

    /**
    * Turns controls gray.
    */
    public void ColorizeControls(Color? color = null)
    {
        fadeControlColorCr = FadeColor(color);
        StartCoroutine(fadeControlColorCr);
    }

    /**
    * Makes control colors take on their values that they were when the object was constructed.
    */
    private void UncolorizeControls()
    {
        VolumeCenterFill.color = volumeCenterColor;
        GainCenterFill.color = gainCenterColor;
        VolumeFill.color = volumeRimColorForeground;
        GainFill.color = gainRimColorForeground;
        VolumeRimBackground.color = volumeRimColorBackground;
        GainRimBackground.color = gainRimColorBackground;
    }
    
    /**
     * Coroutine for transitioning smoothly from the rim color of the control to the mute color and back.
     * @param Color The color where the Coroutine will end up. Grey for mute colors, original colors for not-on-mute.
     */
    private IEnumerator FadeColor(Color? color = null)
    {
        Color centerInitVolume = VolumeCenterFill.color;
        Color centerInitGain = GainCenterFill.color;
        Color rimInitVolume = VolumeRimBackground.color;
        Color rimInitGain = GainRimBackground.color;

        float rate = 0f;

        Color centerEndVolume;
        Color centerEndGain;

        if (color == null)
        {
            centerEndVolume = volumeCenterColor;
            centerEndGain = gainCenterColor;
        }
        else
        {
            centerEndVolume = color.Value;
            centerEndGain = color.Value;
        }

        // Lerp the non-circle volume value, including alpha.
        Color rimEndVolume = centerEndVolume;
        // Rim backgrounds end at the target color with alpha 63/255, about 25%, so the rim stays
        // fainter than the center.
        rimEndVolume.a = 63 / 255f;

        // Lerp the non-circle gain value, including alpha.
        Color rimEndGain = centerEndGain;
        rimEndGain.a = 63 / 255f;

        while (rate < 1.0f)
        {
            // At 3x smoothDeltaTime the fade takes about a third of a second. Rate can overshoot 1
            // on the last step, which Color.Lerp clamps.
            rate += Time.smoothDeltaTime * 3f;

            Color centerVolume = Color.Lerp(centerInitVolume, centerEndVolume, rate);
            Color centerGain = Color.Lerp(centerInitGain, centerEndGain, rate);
            Color rimBGroundVolume = Color.Lerp(rimInitVolume, rimEndVolume, rate);
            Color rimBGroundGain = Color.Lerp(rimInitGain, rimEndGain, rate);

            VolumeCenterFill.color = centerVolume;
            GainCenterFill.color = centerGain;
            VolumeRimBackground.color = rimBGroundVolume;
            GainRimBackground.color = rimBGroundGain;

            // The fill arcs take the center color rather than a separate rim color.
            VolumeFill.color = centerVolume;
            GainFill.color = centerGain;
            yield return null;
        }
        yield break;
    }

    /**
     * Locks the gain knob (Sets the active flag to false) and sets the volume knob position to maximum (which is actually
     * pretty close to 0, that area's a little broken in the math or possibly in some textures).
     */
    private void SetPianoKnobs()
    {
        GainKnob.gameObject.SetActive(false);
        NextPresetButton.gameObject.SetActive(false);
        PreviousPresetButton.gameObject.SetActive(false);
        // Rotation 0 is the volume knob's fixed position on the piano screen, where the gain knob
        // is hidden.
        VolumeKnob.SetLocalEulerAnglesZ(0f);
    }

    /**
    * Opens up AudioSetup to allow calibration of latency.
    */
    public void OnAudioSetupButtonPress()
    {
        if (InputCalibrationPanel.isActiveAndEnabled)
        {
            // Easiest way to reset all the effects of calibrating input.
            CloseInputCalibration();
        }
        // The settings are saved before switching pages, so the audio setup page starts from what
        // was last set here.
        MixerController.Instance.Configuration.SaveCurrentPreset();
        SimpleMenuPage<AudioSetupMenuPage>.Show();
    }

    /**
     * Shows or hides the calibration button.
     * @param Boolean True to show the button, false to hide it.
     */
    public void ShowCalibrationButton(bool show)
    {
        CalibrateButton.SetActive(show);
    }

    /**
    * Tells panel and amp upon pressing the calibrate button to show/hide the panel. Locks and unlocks gain controls
    * depending on hiding/showing.
    */
    public void OnCalibrationButtonPress()
    {
        if (!calibrationPanelOn)
        {
            // Calibration is turned off and saved before the panel shows, so the stored state
            // matches the panel being up.
            MixerController.Instance.Configuration.SetInputCalibration(false, false);
            MixerController.Instance.Configuration.SaveCurrentPreset();
            ShowInputCalibrationPanel(true);
        }
        else
        {
            CloseInputCalibration();
        }
    }

    /**
    * Closing re-enables calibration and keeps whatever InputCalibrated value the configuration
    * already holds.
    */
    private void CloseInputCalibration()
    {
        MixerController.Instance.Configuration.SetInputCalibration(true, configuration.InputCalibrated);
        ShowInputCalibrationPanel(false);
    }

    /**
     * Shows or hides the calibration panel, colorizes calibrate button, shows or hides the info bubble.
     * @param Boolean True to show the panel, false to hide it.
     */
    private void ShowInputCalibrationPanel(bool show)
    {
        if (show)
        {
            InputCalibrationPanel.ShowPanel();
            ColorizeControls(MixerMenuPage.GraySolid);
            ColorizeCalibrateButton(Colors.Green);
            ShowHintBubble(false);
        }
        else
        {
            InputCalibrationPanel.HidePanel(false);
            ColorizeCalibrateButton(Color.white);
            ColorizeControls();
        }

        // Only volume, gain and the preset buttons are locked; the HP and LP frequency sliders
        // stay usable.
        LockControls(show);

        // This is set last because Close and Update read it to decide whether to run the toggle
        // again.
        calibrationPanelOn = show;
    }
    
    /**
     * Shows or hides the large direction bubble in the middle of the screen.
     * @param Boolean True to show the bubble, false to hide it.
     */
    private void ShowHintBubble(bool show)
    {
        HintBubble.SetActive(show);
    }

    /**
     * Colors the calibrated button to highlight it for onboarding from new user.
     * @param Color The color to set the button to.
     */
    private void ColorizeCalibrateButton(Color color)
    {
        CalibrateButton.GetComponent<Image>().color = color;
        Image[] imageArray = CalibrateButton.GetComponentsInChildren<Image>();
        for (int i = 0; i < imageArray.Length; ++i)
        {
            imageArray[i].color = color;
        }
    }
    
    /**
     * Locks or unlocks gain controls, used for calibration phase.
     * @param Boolean True to lock controls, false to unlock them.
     */
    private void LockControls(bool locked)
    {
        // Disable gain controls for visual confirmation this step is important and sliders don't read
        // outside of the [0,1] range.
        VolumeSlider.enabled = !locked;
        GainSlider.enabled = !locked;

        NextPresetButton.interactable = !locked;
        PreviousPresetButton.interactable = !locked;
    }

    /**
     * Show tube and clipping LED indicators and sliders for HP/LP Freq and Feedback Mute. Not used in commercial release.
     */
    public void OnAdvancedOptionsButtonPress()
    {
        if (AdvancedOptionsPanel.activeSelf)
        {
            AdvancedOptionsPanel.SetActive(false);
        }
        else
        {
            AdvancedOptionsPanel.SetActive(true);
        }
    }

    /** Convert linear range [0, 1] to a knob angle. */
    private float VolumeToAngle(float value)
    {
        // Map to [minAngle, maxAngle]
        float returnValue = (value * angleRange) + AngleMin;

        // Values outside [0, 1] give angles outside [35, 325] and are not clamped.
        return returnValue;
    }

    /** Convert linear range (0, 1) to circular image fill amounts. */
    private float FillAmount(float value)
    {
        // The texture arc is 304 degrees plus a 28° offset. A value of 0 gives 28/360 ≈ 0.078, 0.5
        // gives 0.5, and 1 gives 332/360 ≈ 0.922 of the circle.
        float maxSize = 360f - 56f; // Range of texture
        float outValue = ((value * (maxSize)) / (360) + AngleMinFill / 360f);
        return outValue;
    }

    /**
     *  Returns corrdinates for light tracking knob in the round.
     * @param Float Tracking coordinate x.
     * @param Float Tracking coordinate y.
     * @param Float Angle to track to (ranges from 0 to 360 which is half a turn).
     * @param Float Length of light around track.
     */
    private void CalculateKnobPosition(out float x, out float y, float angle, float length)
    {
        // Returns a point at distance length from the knob center. The quadrants are mirrored, so
        // 35° lands lower left at (-0.574, -0.819)·length, 180° straight up at (0, length), and
        // 325° lower right at (0.574, -0.819)·length.
        if (angle >= AngleMin && angle < 90)
        {
            angle = 90 - angle;
            x = -Mathf.Cos(angle * (Mathf.PI / 180));
            y = -Mathf.Sin(angle * (Mathf.PI / 180));
        }
        else if (angle >= 90 && angle < 180)
        {
            angle = angle - 90;
            x = -Mathf.Cos(angle * (Mathf.PI / 180));
            y = Mathf.Sin(angle * (Mathf.PI / 180));
        }
        else if (angle >= 180 && angle <= 270)
        {
            angle = 270 - angle;
            x = Mathf.Cos(angle * (Mathf.PI / 180));
            y = Mathf.Sin(angle * (Mathf.PI / 180));
        }
        else
        {
            // Angles above 270 and any angle under AngleMin both land here.
            angle = angle - 270;
            x = Mathf.Cos(angle * (Mathf.PI / 180));
            y = -Mathf.Sin(angle * (Mathf.PI / 180));
        }

        x = x * length;
        y = y * length;
    }

}
