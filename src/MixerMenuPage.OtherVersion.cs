/*
 * Runs the instrument mixer page, where circular knobs backed by sliders edit the volume, gain and
 * filter values held in the injected mixer configuration. Start adapts the layout for piano or
 * voice, routes slider changes into the configuration, and subscribes to the configuration so each
 * value change redraws its knob's fill and dot. Knob drawing maps a 0..1 value to an angle and
 * then to a dot offset on a circle. Opening input calibration turns audio effects off and locks
 * the controls until it is closed by the button, by the page closing, or by the panel being hidden
 * elsewhere. Colors captured once in Start are what the fade and reset methods go back to.
 */
using System.Collections;
using System.Diagnostics;
using System.Linq;
using Landador;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;
using Zenject;
using Debug = UnityEngine.Debug;

public class MixerMenuPage : SimpleMenuPage<MixerMenuPage>
{
  private ProfileManager profileManager;
  private InstrumentMixerAnalytics instrumentMixerAnalytics;
  private MixerConfiguration mixerConfiguration;
  /// <summary>
  /// May be null because its injection is optional; the reads of its lead track volume in this
  /// class check for null first.
  /// </summary>
  private MixableAudioTrack mixableAudioTrack;

  [Header("Mixer Items")]
  public InputCalibrationPanel InputCalibrationPanel;
  public GameObject MixerPanel;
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

  /// <summary>
  /// The knob math treats these values as 0..1 percents, with 0 as the knob's minimum.
  /// </summary>
  public Slider VolumeSlider;
  public Slider GainSlider;
  public Slider HpFreqSlider;
  public Slider LpFreqSlider;

  public RectTransform ControlsTransform;
  public RectTransform KnobsTransform;
  public RectTransform ButtonsTransform;

  public GameObject MuteOnFeedbackPane;
  public Switch MuteOnFeedback;

  /// <summary>
  /// Divisor turning a rotation delta into a slider change; a delta of 20 adds 0.1 to the slider
  /// value.
  /// </summary>
  private const float RotationSmoothSpeed = 200f;
  [SerializeField] private VoiceMixerPanel voiceMixerPanelPrefab;

  private Color volumeRimColorForeground;
  private Color volumeRimColorBackground;
  private Color gainRimColorForeground;
  private Color gainRimColorBackground;
  private Color volumeCenterColor;
  private Color gainCenterColor;

  /// <summary>
  /// Radius of the dot's circle on the volume knob; the gain knob and both frequency knobs use
  /// GainLength.
  /// </summary>
  private const float VolLength = 50f;
  private const float GainLength = 25f;
  /// <summary>
  /// Angle for a value of 0; with angleRange 290, a value of 1 lands at 325, leaving a 70-degree
  /// gap at the bottom.
  /// </summary>
  private const float AngleMin = 35f;
  private const float AngleMinFill = 28f;

  /// <summary>
  /// Tint applied to the knobs while the calibration panel is open.
  /// </summary>
  public static Color GraySolid = new Color32(113, 116, 119, 255);

  private float angleRange = 290f;
  /// <summary>
  /// Set only in ShowInputCalibrationPanel; Update, Close and the calibration toggle all read it.
  /// </summary>
  private bool calibrationPanelOn = false;
  private bool clipping;
  /// <summary>
  /// Real time of the last clip; the bulb stays red until 2 seconds pass without another.
  /// </summary>
  private float lastClipTime;
  private bool debugMode;

  //Content
  private TKOneFingerRotationRecognizer oneFingerRotationRecognizer;
  /// <summary>
  /// Knob that one-finger rotation moves; set on a press over a voice knob rim and cleared on
  /// release.
  /// </summary>
  private Slider currentSlider;

  #region Init
  //FOR THE MANAGERS
  [Inject]
  public void Initialize(ProfileManager profileManager, MixerConfiguration mixerConfiguration, InstrumentMixerAnalytics instrumentMixerAnalytics,
    [InjectOptional] MixableAudioTrack mixableAudioTrack)
  {
    // Zenject calls this before Start, which relies on every field here except mixableAudioTrack
    // being set.
    this.profileManager = profileManager;
    this.mixerConfiguration = mixerConfiguration;
    this.instrumentMixerAnalytics = instrumentMixerAnalytics;
    this.mixableAudioTrack = mixableAudioTrack;
  }

  protected override void Open()
  {
    // When the mixer is off or the device is flagged as high latency, the page shows a popup and
    // closes, so base.Open never runs.
    if (!mixerConfiguration.IsMixerEnabled || mixerConfiguration.AndroidDeviceHasHighLatency)
    {
      var message = "Amp disabled";
      var stringBuilder =
        new System.Text.StringBuilder(
          "Your device isn’t fast enough to run virtual amp - to hear your electric guitar you can play with one headphone off or try another device.");

      GenericChoicePopup.Show(message, stringBuilder.ToString(), new string[] {"OK"});
      base.Close();
    }
    else
    {
      base.Open();
    }
  }

  protected override void Close()
  {
    // Closing mid-calibration goes through the toggle so effects are turned back on and the
    // controls unlocked before the preset is saved.
    if (calibrationPanelOn)
      OnCalibrationButtonPress();

    if (mixerConfiguration != null)
      mixerConfiguration.SaveCurrentPreset();

    base.Close();
  }


  private void Start()
  {
    // Layout switches run first because the voice path replaces the serialized UI references with
    // the spawned panel's, and the listeners and color snapshot below must bind to those.
    if (profileManager.CurrentInstrument == Instrument.Piano)
      SetPianoUI();
    else if (profileManager.CurrentInstrument == Instrument.Voice)
      SetVoiceUI();

    instrumentMixerAnalytics.InstrumentMixerOpened();

    // Every slider writes through OnSliderChanged, so any knob move also unmutes and marks the
    // preset modified.
    VolumeSlider.onValueChanged.AddListener(
      (val) => { mixerConfiguration.Volume.Value = OnSliderChanged(VolumeSlider); });

    // For voice the gain slider drives the lead track volume instead of the configuration's gain,
    // and redraws its knob directly since no Gain subscription is made for voice.
    if (profileManager.CurrentInstrument == Instrument.Voice)
    {
      GainSlider.onValueChanged.AddListener((val) =>
      {
        if (mixableAudioTrack != null)
        {
          mixableAudioTrack.LeadTrackVolume = OnSliderChanged(GainSlider);
          UpdateGainKnobValue(mixableAudioTrack.LeadTrackVolume);
        }
      });
    }
    else
    {
      GainSlider.onValueChanged.AddListener((val) => { mixerConfiguration.Gain.Value = OnSliderChanged(GainSlider); });
    }

    HpFreqSlider.onValueChanged.AddListener((val) => { mixerConfiguration.HpFreq.Value = OnSliderChanged(HpFreqSlider); });
    LpFreqSlider.onValueChanged.AddListener((val) => { mixerConfiguration.LpFreq.Value = OnSliderChanged(LpFreqSlider); });

    // Colors are captured before any red or gray tint, so later resets return to the scene's own
    // colors.
    InitializeKnobColors();
    // SetValueWithoutNotify keeps these starting values from firing the listeners above, which
    // would unmute, mark the preset modified and log analytics.
    InitializeKnobValues();

    MuteOnFeedback.Value = mixerConfiguration.MuteOnFeedback;
    MuteOnFeedback.OnValueChanged.AddListener(OnMuteOnFeedbackToggled);

    //suggest a re-calibration only when device is first set up
    if (mixerConfiguration.GuitarEffectsEnabled && !mixerConfiguration.InputCalibrated)
      SuggestInputCalibration();

    if (profileManager.CurrentInstrument != Instrument.Voice)
    {
      var isForPiano = profileManager.CurrentInstrument != Instrument.Piano;
      // The mute-on-feedback pane is shown, and counted in the height, only when the instrument
      // isn't piano.
      MuteOnFeedbackPane.SetActive(isForPiano);

      var knobsHeight = KnobsTransform.sizeDelta.y;
      var muteToggleHeight = MuteOnFeedbackPane.GetComponent<RectTransform>().sizeDelta.y;
      var buttonsHeight = ButtonsTransform.sizeDelta.y;

      var controlsSize = ControlsTransform.sizeDelta;
      var controlsPos = ControlsTransform.anchoredPosition;

      // Example: knobs 300, toggle 60, buttons 100 give 460 (400 for piano); with an old height of
      // 500 and y of 0, y becomes 40 (or 100), shifting by the height removed.
      var controlsHeight = isForPiano ? knobsHeight + muteToggleHeight + buttonsHeight : knobsHeight + buttonsHeight;
      ControlsTransform.sizeDelta =
        new Vector2(controlsSize.x, controlsHeight);
      ControlsTransform.anchoredPosition =
        new Vector2(controlsPos.x, controlsSize.y - controlsHeight + controlsPos.y);
    }

    // Shows the muted state at open; the Muted subscription below does the same for later mutes.
    if (mixerConfiguration.Muted.Value)
      ColorizeControls(Colors.Red);

    // Each change to a configuration value, whether from a slider here or from elsewhere, redraws
    // the matching knob.
    mixerConfiguration.Volume.Subscribe(UpdateVolumeKnobValue).AddTo(this);

    if (profileManager.CurrentInstrument != Instrument.Voice)
      mixerConfiguration.Gain.Subscribe(UpdateGainKnobValue).AddTo(this);

    mixerConfiguration.HpFreq.Subscribe(UpdateHpFreqKnobValue).AddTo(this);
    mixerConfiguration.LpFreq.Subscribe(UpdateLpFreqKnobValue).AddTo(this);

    mixerConfiguration.Muted.Subscribe(muted =>
    {
      if (muted) ColorizeControls(Colors.Red);
    }).AddTo(this);

    UpdateUI();

    //Start a listener for the one finger knob adjust
    oneFingerRotationRecognizer = new TKOneFingerRotationRecognizer();
    oneFingerRotationRecognizer.gestureRecognizedEvent += HandleOnOneFingerRotate;

    // The recognizer is registered only when a camera exists; OnDestroy applies the same test
    // before removing it.
    if (UnityEngine.Camera.main != null || UnityEngine.Camera.allCameras.Length > 0) //refresh bug!
    {
      TouchKit.addGestureRecognizer(oneFingerRotationRecognizer);
    }
  }
  #endregion

  #region One Finger Rotation Event Handling

  public void SetCurrentSlider(Slider slider)
  {
    currentSlider = slider;
  }

  public void OnPointerDown(BaseEventData eventData)
  {
    var data = (PointerEventData) eventData;
    // Stores the press position on the recognizer; SetVoiceUI wires this to the knob rims'
    // pointer-down.
    oneFingerRotationRecognizer.targetPosition = data.position;
  }

  public void OnPointerUp(BaseEventData eventData)
  {
    currentSlider = null;
  }


  protected override void OnDestroy()
  {
    if (oneFingerRotationRecognizer != null)
    {
      // Unhooks the handler and unregisters the recognizer, then drops the switch listeners, so
      // nothing calls into this page after it is destroyed.
      oneFingerRotationRecognizer.gestureRecognizedEvent -= HandleOnOneFingerRotate;
      if (UnityEngine.Camera.main != null || UnityEngine.Camera.allCameras.Length > 0) //refresh bug!
      {
        TouchKit.removeGestureRecognizer(oneFingerRotationRecognizer);
      }
    }

    MuteOnFeedback.OnValueChanged.RemoveAllListeners();

    base.OnDestroy();
  }

  void HandleOnOneFingerRotate(TKOneFingerRotationRecognizer r)
  {
    if (currentSlider != null)
    {
      // A delta of 20 adds 0.1; setting Slider.value raises onValueChanged, so the change reaches
      // the configuration just like a drag.
      currentSlider.value += r.deltaRotation / RotationSmoothSpeed;
    }
  }

  #endregion

  #region UI Methods

  public void OnMuteOnFeedbackToggled(bool state)
  {
    mixerConfiguration.MuteOnFeedback = state;
  }

  private float OnSliderChanged(Slider knob)
  {
    // Shared by all slider listeners: any knob move unmutes, and a value above zero restores the
    // original colors, clearing a red mute tint.
    mixerConfiguration.Muted.Value = false;

    //if moving from knob at zero
    if (knob.value > 0)
      UncolorizeControls();

    if (mixerConfiguration.GuitarEffectsEnabled)
    {
      mixerConfiguration.EffectPresetController.SetModified(true);
    }

    // Only the volume slider counts for this analytics call.
    AnalyticsEffectsEnabled(knob, knob.value > 0);

    return knob.value;
  }

  private void SetLeadtrackVolume(float value)
  {
    if (mixableAudioTrack != null)
      mixableAudioTrack.LeadTrackVolume = value;
  }

  //Collects metric if audio is going from any state to a state where any volume is set on spectrum volume scale
  public void AnalyticsEffectsEnabled(Slider knob, bool setEffectsAudible)
  {
    // Matches by GameObject name, so any slider named like the volume slider is treated as it.
    if (knob.name != VolumeSlider.name) return; //don't care

    // Only transitions of EffectsAudible are logged: the first move above zero, or the first
    // return to zero; moves that keep the same state return early.
    if (setEffectsAudible)
    {
      if (!mixerConfiguration.EffectsAudible)
      {
        mixerConfiguration.EffectsAudible = true;
      }
      else
      {
        return;
      }
    }
    else
    {
      if (mixerConfiguration.EffectsAudible)
      {
        mixerConfiguration.EffectsAudible = false;
      }
      else
      {
        return;
      }
    }

    instrumentMixerAnalytics.EffectStateChanged(mixerConfiguration.GetCurrentPresetEnumString(),
      mixerConfiguration.EffectsAudible);
  }

  private void OnEnable()
  {
    // Debug widgets are visible only when debugMode is set.
    ClippingBulb.gameObject.SetActive(debugMode);
    AdvancedOptionsButton.gameObject.SetActive(debugMode);
  }

  public void SuggestInputCalibration()
  {
    // Called from Start when guitar effects are on and input isn't calibrated; the bubble is
    // hidden again when the calibration panel opens.
    ShowHintBubble(true);
    ColorizeCalibrateButton(Color.white);
  }

  #endregion

  #region Button Event Handling

  public void NextPresetButtonClick()
  {
    // Preset cycling forward only works with guitar effects on; after switching, the preset's
    // saved user settings are loaded and UpdateUI refreshes the label and arrows.
    if (!mixerConfiguration.GuitarEffectsEnabled)
      return;

    UncolorizeControls();

		mixerConfiguration.EffectPresetController.NextPreset();
    mixerConfiguration.LoadPresetUserSettings();
    UpdateUI();
  }

  public void PreviousPresetButtonClick()
  {
    UncolorizeControls();

		mixerConfiguration.EffectPresetController.PreviousPreset();
    mixerConfiguration.LoadPresetUserSettings();
    UpdateUI();
  }

  private void UpdateUI()
  {
    // For synthesized instruments the label and arrows are left unchanged.
    if (!mixerConfiguration.IsForSynthesizedInstrument)
    {
      MixerInstrumentLabel.text = mixerConfiguration.EffectPresetController.CurrentPreset.PresetName;

      // Arrows are hidden at either end of the preset list so cycling can't run past the first or
      // last preset.
      NextPresetButton.gameObject.SetActive(!mixerConfiguration.EffectPresetController.IsLastPreset);
      PreviousPresetButton.gameObject.SetActive(!mixerConfiguration.EffectPresetController.IsFirstPreset);
    }
  }

  #endregion

  #region UI Colors
  private void InitializeKnobColors()
  {
    volumeCenterColor = VolumeCenterFill.color;
    gainCenterColor = GainCenterFill.color;

    volumeRimColorForeground = VolumeFill.color;
    gainRimColorForeground = GainFill.color;

    volumeRimColorBackground = VolumeRimBackground.color;
    gainRimColorBackground = GainRimBackground.color;
  }
  #endregion

  #region UI Values
  private void InitializeKnobValues()
  {
    // Null checks guard sliders missing from the scene.
    if (VolumeSlider != null)
      VolumeSlider.SetValueWithoutNotify(mixerConfiguration.Volume.Value);

    if (GainSlider != null)
    {
      if (profileManager.CurrentInstrument != Instrument.Voice)
        GainSlider.SetValueWithoutNotify(mixerConfiguration.Gain.Value);
      else if (mixableAudioTrack != null)
        GainSlider.SetValueWithoutNotify(mixableAudioTrack.LeadTrackVolume);
    }
  }

  private void UpdateVolumeKnobValue(float percent)
  {
    // Value goes to fill, angle and dot; example 0.5: fill 0.5, angle 180, dot at (0, 50),
    // straight above the center.
    VolumeSlider.value = percent;
    VolumeFill.fillAmount = FillAmount(percent);
    var volKnobPosition = CalculateKnobPosition(VolumeToAngle(percent), VolLength);
    VolumeKnobBlackDot.SetPositionX(volKnobPosition.Item1);
    VolumeKnobBlackDot.SetPositionY(volKnobPosition.Item2);
  }

  private void UpdateGainKnobValue(float percent)
  {
    GainSlider.value = percent;
    GainFill.fillAmount = FillAmount(percent);
    // Same mapping with radius 25; a value of 0 gives fill about 0.078, angle 35 and a dot near
    // (-14.3, -20.5).
    var gainKnobPosition = CalculateKnobPosition(VolumeToAngle(percent), GainLength);
    GainKnobBlackDot.SetPositionX(gainKnobPosition.Item1);
    GainKnobBlackDot.SetPositionY(gainKnobPosition.Item2);
  }

  private void UpdateHpFreqKnobValue(float percent)
  {
    HpFreqSlider.value = percent;
    // The frequency knobs have no fill images, so only the dot moves.
    var knobPosition = CalculateKnobPosition(VolumeToAngle(percent), GainLength);
    HPFreqKnobBlackDot.SetPositionX(knobPosition.Item1);
    HPFreqKnobBlackDot.SetPositionY(knobPosition.Item2);
  }

  private void UpdateLpFreqKnobValue(float percent)
  {
    LpFreqSlider.value = percent;
    var knobPosition = CalculateKnobPosition(VolumeToAngle(percent), GainLength);
    LPFreqKnobBlackDot.SetPositionX(knobPosition.Item1);
    LPFreqKnobBlackDot.SetPositionY(knobPosition.Item2);
  }
  #endregion

  //Frame Updating
  protected override void Update()
  {
    base.Update();
    // If the calibration panel was hidden by something other than this page, the toggle runs to
    // restore effects and unlock the controls.
    if (calibrationPanelOn && !InputCalibrationPanel.isActiveAndEnabled)
      OnCalibrationButtonPress();

    if (debugMode)
      UpdateClippingIndicator();
  }

  private void UpdateClippingIndicator()
  {
    // An input level of 1 or more counts as a clip.
    if (AudioEngine.Instance.InputLevel() >= 1)
    {
      clipping = true;
      lastClipTime = Time.realtimeSinceStartup;
      ClippingBulb.color = Color.red;
    }
    else if (clipping && Time.realtimeSinceStartup - lastClipTime > 2)
    {
      // After 2 seconds of real time with no new clip, the bulb turns back to gray.
      clipping = false;
      ClippingBulb.color = Color.gray;
    }
  }

  public void ColorizeControls(Color? color = null)
  {
    // Null fades back to the captured center colors; a value fades all knobs to that color.
    StartCoroutine(FadeControlColors(color));
  }

  private IEnumerator FadeControlColors(Color? color = null)
  {
    var startVolumeCenterColor = VolumeCenterFill.color;
    var startGainCenterColor = GainCenterFill.color;
    var startVolumeRimColor = VolumeRimBackground.color;
    var startGainRimColor = GainRimBackground.color;
    var progress = 0f;

    Color targetVolumeColor;
    Color targetGainColor;
    // The fill images fade to the same target as the centers; the rims fade to that target with a
    // fixed alpha.
    if (!color.HasValue)
    {
      targetVolumeColor = volumeCenterColor;
      targetGainColor = gainCenterColor;
    }
    else
    {
      targetVolumeColor = color.Value;
      targetGainColor = color.Value;
    }

    var targetVolumeRimColor = targetVolumeColor;
    targetVolumeRimColor.a = 0.24705882f;
    var targetGainRimColor = targetGainColor;
    targetGainRimColor.a = 0.24705882f;

    while (progress < 1f)
    {
      // Progress grows about 3 per second, so a fade takes about a third of a second, roughly 20
      // frames at 60 fps; Color.Lerp clamps, so the last step lands exactly on the target.
      progress += Time.smoothDeltaTime * 3f;
      var volumeColor = Color.Lerp(startVolumeCenterColor, targetVolumeColor, progress);
      var gainColor = Color.Lerp(startGainCenterColor, targetGainColor, progress);
      var volumeRimColor = Color.Lerp(startVolumeRimColor, targetVolumeRimColor, progress);
      var gainRimColor = Color.Lerp(startGainRimColor, targetGainRimColor, progress);

      VolumeCenterFill.color = volumeColor;
      GainCenterFill.color = gainColor;
      VolumeRimBackground.color = volumeRimColor;
      GainRimBackground.color = gainRimColor;
      VolumeFill.color = volumeColor;
      GainFill.color = gainColor;

      yield return null;
    }
  }

  private void UncolorizeControls()
  {
    // Instant, unlike the fade: each image returns to its own captured color, while the null fade
    // gives the fills the center colors.
    VolumeCenterFill.color = volumeCenterColor;
    GainCenterFill.color = gainCenterColor;

    VolumeFill.color = volumeRimColorForeground;
    GainFill.color = gainRimColorForeground;

    VolumeRimBackground.color = volumeRimColorBackground;
    GainRimBackground.color = gainRimColorBackground;
  }

  private void SetPianoUI()
  {
    // Piano gets a single centered volume knob with no preset arrows and no calibrate button.
    MixerInstrumentLabel.text = "Piano volume";
    GainKnob.gameObject.SetActive(false);
    NextPresetButton.gameObject.SetActive(false);
    PreviousPresetButton.gameObject.SetActive(false);

    VolumeKnob.SetAnchoredPositionX(0f);

    ShowCalibrationButton(false);
  }

  #region Voice Specific UI
  private void SetVoiceUI()
  {
    MixerPanel.gameObject.SetActive(false);
    // Hides the scene panel and spawns the voice panel in its place, first among the parent's
    // children.
    var panel = Instantiate(voiceMixerPanelPrefab, MixerPanel.transform.parent.transform);
    panel.transform.SetAsFirstSibling();
    panel.Initialize(mixerConfiguration, mixableAudioTrack);

    // Re-points the fields so the rest of the class drives the voice panel; the preset buttons,
    // calibrate button and frequency controls still refer to the scene objects.
    VolumeKnob = panel.FeedthroughVolumeKnob;
    GainKnob = panel.GuideVocalKnob;

    VolumeKnobBlackDot = panel.FeedthroughVolumeKnobBlackDot;
    GainKnobBlackDot = panel.GuideVocalKnobBlackDot;
    MixerInstrumentLabel = panel.MixerInstrumentLabel;

    VolumeCenterFill = panel.FeedthroughVolumeCenterFill;
    GainCenterFill = panel.GuideVocalVolumeCenterFill;
    VolumeFill = panel.FeedthroughVolumeFill;
    GainFill = panel.GuideVocalVolumeFill;
    VolumeRimBackground = panel.FeedthroughVolumeRimBackground;
    GainRimBackground = panel.GuideVocalVolumeRimBackground;

    VolumeSlider = panel.FeedthroughVolumeSlider;
    GainSlider = panel.GuideVocalVolumeSlider;

    ControlsTransform = panel.ControlsTransform;
    KnobsTransform = panel.KnobsTransform;
    ButtonsTransform = panel.ButtonsTransform;

    // Pressing a rim stores the press position and picks the slider the rotation gesture moves;
    // releasing clears it.
    VolumeRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerDown, OnPointerDown);
    VolumeRimBackground.gameObject.AddEventTriggerAction(EventTriggerType.PointerDown, () => SetCurrentSlider(VolumeSlider));
    VolumeRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerUp, OnPointerUp);
    VolumeRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerDown, OnPointerDown);

    GainRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerDown, OnPointerDown);
    GainRimBackground.gameObject.AddEventTriggerAction(EventTriggerType.PointerDown, () => SetCurrentSlider(GainSlider));
    GainRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerUp, OnPointerUp);
    GainRimBackground.gameObject.AddEventTriggerListener(EventTriggerType.PointerDown, OnPointerDown);

    panel.AudioSetupButton.AddEventTriggerAction(EventTriggerType.PointerClick, OnAudioSetupButtonPress);
    panel.CalibrationButton.AddEventTriggerAction(EventTriggerType.PointerClick, OnCalibrationButtonPress);

    // Draws the gain knob from the current lead track volume.
    if (mixableAudioTrack != null)
      UpdateGainKnobValue(mixableAudioTrack.LeadTrackVolume);
  }

  public void OnAudioSetupButtonPress()
  {
    // Leaving for audio setup closes calibration first, so effects are turned back on before the
    // preset is saved.
    if (InputCalibrationPanel.isActiveAndEnabled)
      CloseInputCalibration();

    mixerConfiguration.SaveCurrentPreset();
    AudioSetupMenuPage.Show();
  }
  #endregion

  #region Input Calibration

  public void ShowCalibrationButton(bool show)
  {
    CalibrateButton.SetActive(show);
  }

  public void OnCalibrationButtonPress()
  {
    if (!calibrationPanelOn)
    {
      // Effects are turned off and the preset saved before the calibration panel shows.
      mixerConfiguration.EnableAudioEffects(false);
      mixerConfiguration.SaveCurrentPreset();

      ShowInputCalibrationPanel(true);
    }
    else
    {
      CloseInputCalibration();
    }
  }

  private void CloseInputCalibration()
  {
    // Effects come back on, passing whether input is now calibrated.
    mixerConfiguration.EnableAudioEffects(true, mixerConfiguration.InputCalibrated);
    ShowInputCalibrationPanel(false);
  }

  private void ShowInputCalibrationPanel(bool show)
  {
    if (show)
    {
      InputCalibrationPanel.ShowPanel();
      ColorizeControls(GraySolid);
      ColorizeCalibrateButton(Colors.Green);

      ShowHintBubble(false);
    }
    else
    {
      InputCalibrationPanel.HidePanel();
      ColorizeCalibrateButton(Color.white);
      ColorizeControls();
    }

    // Both directions lock or unlock the controls and set the flag that Update, Close and the
    // toggle read.
    LockControls(show);
    calibrationPanelOn = show;
  }

  private void ShowHintBubble(bool show)
  {
    HintBubble.SetActive(show);
  }

  private void ColorizeCalibrateButton(Color color)
  {
    CalibrateButton.GetComponent<Image>().color = color;
    // GetComponentsInChildren also returns the button's own Image, so every image in the button
    // gets the color.
    var images = CalibrateButton.GetComponentsInChildren<Image>();
    for (int i = 0; i < images.Length; i++)
    {
      images[i].color = color;
    }
  }

  private void LockControls(bool value)
  {
    // Disabled sliders ignore drags, and the preset buttons stop taking clicks.
    VolumeSlider.enabled = !value;
    GainSlider.enabled = !value;

    NextPresetButton.interactable = !value;
    PreviousPresetButton.interactable = !value;
  }
  #endregion

  #region Advanced Options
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
  #endregion

  #region Knob Intensity Conversion
  private float VolumeToAngle(float percent)
  {
    // 0 maps to 35, 0.5 to 180 and 1 to 325 degrees.
    var angle = percent * angleRange + AngleMin;
    return angle;
  }

  private float FillAmount(float percent)
  {
    // This local hides the angleRange field; percent 0 gives about 0.078, 0.5 gives 0.5, and 1
    // gives about 0.922 of a full circle.
    var angleRange = 304; //360-2*28
    var value = (percent * angleRange / 360) + 0.0777777777777778f;
    return value;
  }


  //real circular logic
  private Tuple<float, float> CalculateKnobPosition(float angle, float length)
  {
    // Each branch works out to x = -sin(angle) and y = -cos(angle), with the angle measured from
    // straight down through the left: 90 is left, 180 top, 270 right; 35 gives (-0.574, -0.819).
    float x;
    float y;
    if (angle >= AngleMin && angle < 90)
    {
      angle = 90 - angle;
      x = -Mathf.Cos((angle * Mathf.PI) / 180);
      y = -Mathf.Sin((angle * Mathf.PI) / 180);
    }
    else if (angle >= 90 && angle < 180)
    {
      angle -= 90;
      x = -Mathf.Cos((angle * Mathf.PI) / 180);
      y = Mathf.Sin((angle * Mathf.PI) / 180);
    }
    else if (angle >= 180 && angle <= 270)
    {
      angle = 270 - angle;
      x = Mathf.Cos((angle * Mathf.PI) / 180);
      y = Mathf.Sin((angle * Mathf.PI) / 180);
    }
    else
    {
      angle -= 270;
      x = Mathf.Cos((angle * Mathf.PI) / 180);
      y = -Mathf.Sin((angle * Mathf.PI) / 180);
    }

    // Scales the unit offset to the knob's radius.
    x *= length;
    y *= length;

    return Tuple.Create(x, y);
  }
  #endregion
}
