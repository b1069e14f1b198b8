/*
 * Shared behavior for instrument mixer panels: it receives the configuration, analytics and menu
 * services through Zenject injection, turns one-finger rotation gestures into slider changes, and
 * runs the input calibration panel. Subclasses override VolumeSlider, InitializeKnobValues,
 * ColorizeControls and LockControls, whose base versions only log a warning or return null. A drag
 * works in three steps: OnPointerDown sets the gesture target, SetCurrentSlider picks the slider,
 * and OnPointerUp clears it. Opening calibration disables audio effects and grays and locks the
 * knobs, and closing it restores them; OnDestroy also restores effects if the panel is still open.
 */
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
///     Base class containing blueprints and some common functionalities for mixers.
/// </summary>
public class MixerBase : MonoBehaviour
{
    #region Private Constants

    /// <summary>
    /// Divisor from gesture degrees to slider units: a deltaRotation of 20 moves the slider by 0.1.
    /// </summary>
    private const float RotationSmoothSpeed = 200f;

    #endregion

    #region Public Fields

    public RectTransform AdvancedOptionsButton;
    public Text MixerInstrumentLabel;
    public bool DebugMode;
    public PianoConfigManager MixerConfiguration;
    public InstrumentMixerAnalytics InstrumentMixerAnalytics;

    #endregion

    #region Private Serialized Fields

    [SerializeField]
    private GameObject calibrateButton;

    [SerializeField]
    private GameObject hintBubble;

    [SerializeField]
    private GameObject inputCalibrationPanelGo;

    [SerializeField]
    private GameObject advancedOptionsPanel;

    #endregion

    #region Private Fields

    private OneFingerRotationRecognizer oneFingerRotationRecognizer;
    private Slider currentSlider;
    private InputCalibrationPanel inputCalibrationPanel;
    private MenuManager menuManager;

    #endregion

    #region Private Readonly Fields

    /// <summary>
    /// Knob color used while the calibration panel is open.
    /// </summary>
    private readonly Color graySolid = new Color32(113, 116, 119, 255);

    #endregion
    
    #region Properties

    /// <summary>
    /// Null unless a subclass overrides it, in which case AnalyticsEffectsEnabled returns early.
    /// </summary>
    public virtual Slider VolumeSlider { get; }

    public bool CalibrationPanelOn { get; private set; }

    public GameObject CalibrateButton { get { return calibrateButton; } }

    public InputCalibrationPanel InputCalibrationPanel { get { return inputCalibrationPanel; } }
    
    #endregion

    #region Injection

    [Zenject.Inject]
    public void Initialize(PianoConfigManager pianoMixerConfigManager, InstrumentMixerAnalytics instrumentMixerAnalytics, MenuManager menuManager)
    {
        MixerConfiguration = pianoMixerConfigManager;
        InstrumentMixerAnalytics = instrumentMixerAnalytics;
        this.menuManager = menuManager;
    }

    #endregion

    #region MonoBehaviour Methods

    private void Awake()
    {
        oneFingerRotationRecognizer = new OneFingerRotationRecognizer();
        oneFingerRotationRecognizer.gestureRecognizedEvent += HandleOnOneFingerRotate;

        // The recognizer is registered only when a camera exists; OnDestroy repeats the same test
        // before removing it.
        if (Camera.main != null || Camera.allCameras.Length > 0)
        {
            TouchKit.addGestureRecognizer(oneFingerRotationRecognizer);
        }
    }

    protected virtual void OnDestroy()
    {
        SaveConfiguration();
        if (CalibrationPanelOn)
        {
            // Opening the panel disabled audio effects, so closing the mixer mid-calibration has
            // to turn them back on here.
            MixerConfiguration.EnableAudioEffects(true, MixerConfiguration.InputCalibrated);
        }

        if (oneFingerRotationRecognizer != null)
        {
            oneFingerRotationRecognizer.gestureRecognizedEvent -= HandleOnOneFingerRotate;
            if (Camera.main != null || Camera.allCameras.Length > 0)
            {
                TouchKit.removeGestureRecognizer(oneFingerRotationRecognizer);
            }
        }
    }

    #endregion

    #region Public Methods

    public void SaveConfiguration()
    {
        if (MixerConfiguration != null)
        {
            MixerConfiguration.SaveCurrentPreset();
        }
    }

    public void SetCurrentSlider(Slider slider)
    {
        currentSlider = slider;
    }

    public void SuggestInputCalibration()
    {
        if (hintBubble == null || calibrateButton == null)
        {
            return;
        }
        hintBubble.SetActive(true);
        ColorizeCalibrateButton(Color.white);
    }

    public void OnCalibrationButtonPress()
    {
        // Audio effects are turned off before the panel shows; OnInputCalibrationWasClosed turns
        // them back on when the panel's PanelClosed stream emits.
        if (!CalibrationPanelOn)
        {
            MixerConfiguration.EnableAudioEffects(false, false);
            ShowInputCalibrationPanel();
        }
        else
        {
            inputCalibrationPanel.HidePanel(false);
        }
    }

    public void HandleOnOneFingerRotate(OneFingerRotationRecognizer recognizer)
    {
        if (currentSlider != null)
        {
            // Rotation applies only between SetCurrentSlider and OnPointerUp; with no slider
            // chosen the gesture is ignored.
            currentSlider.value += recognizer.deltaRotation / RotationSmoothSpeed;
        }
    }

    public void AnalyticsEffectsEnabled(Slider slider, bool effectsAudible)
    {
        // Only the volume slider reports effect audibility.
        if (VolumeSlider == null || VolumeSlider != slider)
        {
            return;
        }

        // Analytics fire only when EffectsAudible flips: dropping volume to 0 while audible sends
        // one event, while moving from 0.2 to 0.3 changes nothing and returns without sending.
        if (effectsAudible && !MixerConfiguration.EffectsAudible)
        {
            MixerConfiguration.EffectsAudible = true;
        }
        else if (!effectsAudible && MixerConfiguration.EffectsAudible)
        {
            MixerConfiguration.EffectsAudible = false;
        }
        else
        {
            return;
        }

        InstrumentMixerAnalytics.EffectStateChanged(MixerConfiguration.GetCurrentPresetEnumString(), MixerConfiguration.EffectsAudible);
    }

    public void OnPointerDown(BaseEventData eventData)
    {
        var pointerEventData = (PointerEventData) eventData;
        oneFingerRotationRecognizer.targetPosition = pointerEventData.position;
    }

    public void OnPointerUp(BaseEventData eventData)
    {
        currentSlider = null;
    }

    public void OnAudioSetupButtonPress()
    {
        if (inputCalibrationPanel != null && inputCalibrationPanel.isActiveAndEnabled)
        {
            inputCalibrationPanel.HidePanel(true);
        }
        SaveConfiguration();
        OpenAudioSetup();
    }
    
    public void OnAdvancedOptionsButtonPress()
    {
        if (advancedOptionsPanel.activeSelf)
        {
            advancedOptionsPanel.SetActive(false);
        }    
        else
        {
            advancedOptionsPanel.SetActive(true);
        }
    }
    
    public virtual float OnSliderChanged(Slider slider)
    {
        // Any knob movement unmutes, but colors come back only when the new value is above zero,
        // so a knob turned to 0 keeps its current tint.
        MixerConfiguration.Muted.Value = false;

        if (slider.value > 0)
        {
            ColorizeControls();
        }

        if (MixerConfiguration.GuitarEffectsEnabled)
        {
            MixerConfiguration.EffectPresetController.TriggerPresetChanged(true);
        }
        AnalyticsEffectsEnabled(slider, slider.value > 0);
        // The caller stores this return value into the matching configuration property.
        return slider.value;
    }

    public virtual void InitializeKnobValues()
    {
        YLog.UnityLogger(YLog.Level.Warn, "Trying to initialize mixer knob values, but mixer was not found.");
    }

    public virtual void ColorizeControls(Color? knobColor = null)
    {
        YLog.UnityLogger(YLog.Level.Warn, "Trying to colorize mixer knobs, but mixer was not found.");
    }

    public virtual void LockControls(bool lockStatus)
    {
        YLog.UnityLogger(YLog.Level.Warn, "Trying to lock mixer knob controls, but mixer was not found.");
    }
    
    #endregion

    #region Private Methods

    private void ShowInputCalibrationPanel()
    {
        if (inputCalibrationPanel == null && inputCalibrationPanelGo != null)
        {
            // The prefab field is overwritten with the new instance, so the panel is created and
            // PanelClosed subscribed only on the first call; later calls reuse it.
            inputCalibrationPanelGo = Instantiate(inputCalibrationPanelGo, transform.parent.transform).gameObject;
            inputCalibrationPanel = inputCalibrationPanelGo.GetComponent<InputCalibrationPanel>();
            inputCalibrationPanel.HidePanel(true);
            inputCalibrationPanelGo.transform.SetAsLastSibling();
            inputCalibrationPanel.PanelClosed.Subscribe(_ =>
            {
                OnInputCalibrationWasClosed();
            }).AddTo(this);
        }

        inputCalibrationPanel.ShowPanel();
        ColorizeControls(graySolid);
        ColorizeCalibrateButton(Colors.Green);
        hintBubble.SetActive(false);
        LockControls(true);
        CalibrationPanelOn = true;
    }

    private void OnInputCalibrationWasClosed()
    {
        // Restores effects according to the current calibration state and undoes the gray, green,
        // lock and flag changes made when the panel opened.
        MixerConfiguration.EnableAudioEffects(true, MixerConfiguration.InputCalibrated);
        ColorizeCalibrateButton(Color.white);
        ColorizeControls(); //Remove Gray Colors
        LockControls(false);
        CalibrationPanelOn = false;
    }

    private void ColorizeCalibrateButton(Color color)
    {
        calibrateButton.GetComponent<Image>().color = color;
        // Child images are recolored as well, so everything inside the button takes the same
        // color.
        var buttonImages = calibrateButton.GetComponentsInChildren<Image>();
        for (var i = 0; i < buttonImages.Length; i++)
        {
            buttonImages[i].color = color;
        }
    }

    private void OpenAudioSetup()
    {
        var audioSetupMenu = menuManager.CreateInstance<AudioSetupMenuPage>(null);
        audioSetupMenu.Show();
    }

    #endregion
}
