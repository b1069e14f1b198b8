/*
 * Drives a Unity mixer panel where the player sets volume and gain for a synthesized keyboard or
 * for the current guitar preset. In debug mode it also sets high- and low-pass frequencies. Slider
 * listeners write into Volume, Gain, hpFreq and lpFreq and raise valuesChanged. Update then pushes
 * those values to AudioEngine or the GuitarPresetController preset and redraws knob fills and dot
 * positions at most once per frame. Values persist in PlayerPrefs under keys built in OnEnable and
 * LoadPresetUserSettings, and are saved when the panel hides, muting happens or calibration
 * begins. While the input calibration sub-panel is open, the controls are locked and grayed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MixerPanelUI : MonoBehaviour
{
	public InputCalibrationPanel InputCalibrationPanel;
	public GameObject            MixerPanel;
	public GameObject            PanelButton;
	public RectTransform         GainKnob;
	public RectTransform         VolumeKnob;
	public RectTransform         Triangle;
	public RectTransform         VolumeKnobBlackDot;
	public RectTransform         GainKnobBlackDot;
	public Image                 PanelButtonCircle;
	public Image                 PanelButtonSpeaker;
	public Button                NextPresetButton;
	public Button                PreviousPresetButton;
	public GameObject            CalibrateButton;
	public GameObject            HintBubble;
	public Text                  MixerInstrumentLabel; //shows either preset name for guitar or type of instrument
	public GameObject            AdvancedOptionsPanel; //will show hpf, lpf toggles and certain effects
	public RectTransform         advancedOptionsButton;
	public RectTransform         HPFreqKnobBlackDot;
	public GameObject            TubeHPFreqKnob;
	public RectTransform         LPFreqKnobBlackDot;
	public GameObject            TubeLPFreqKnob;
	public GameObject            DebugText;
	public Image                 VolumeCenterFill;
	public Image                 GainCenterFill;
	public Image                 VolumeFill;
	public Image                 GainFill;
	public Image                 VolumeRimBackground;
	public Image                 GainRimBackground;
	public Image                 ClippingBulb;
	public TweenPosition         ShowPanelTween;
	public Slider                volumeSlider, gainSlider, hpFreqSlider, lpFreqSlider;
	public float                 Volume, Gain;
	
	/// <summary>
	/// Local Y of this object while the toggle button is hidden; the shown position is this minus
	/// panelVisiblePositionDelta.
	/// </summary>
	private const float PanelInitialPositionY = 415f;
	private const float SlideSpeed            = 1000f;
	/// <summary>
	/// Radius in local units of the dot's orbit on the volume knob; the gain, HP and LP dots use
	/// the smaller GainLength.
	/// </summary>
	private const float VolLength             = 50;
	private const float GainLength            = 25;
	/// <summary>
	/// Angle in degrees for a knob value of 0; with angleRange 290, a value of 1 lands at 325,
	/// leaving a 70 degree gap at the bottom.
	/// </summary>
	private const float AngleMin              = 35;
	/// <summary>
	/// Degrees left unfilled at each end of a rim: value 0 fills 28/360 ≈ 0.078 and value 1 fills
	/// 332/360 ≈ 0.922.
	/// </summary>
	private const float AngleMinFill          = 28;
	
	/// <summary>
	/// How far down the panel moves when the toggle button shows; SetPanelVisiblePosition replaces
	/// it.
	/// </summary>
	private float             panelVisiblePositionDelta = 100;
	private GuitarPresetController guitarPresetController;
	/// <summary>
	/// Holds the most recent FadeColor coroutine started by ColorizeControls.
	/// </summary>
	private IEnumerator            fadeControlColorCr;
	/// <summary>
	/// The six colors below are captured in Start as the resting look; UncolorizeControls restores
	/// them and FadeColor(null) fades back to the center ones.
	/// </summary>
	private Color                  volumeRimColorForeground;
	private Color                  volumeRimColorBackground;
	private Color                  gainRimColorForeground;
	private Color                  gainRimColorBackground;
	private Color                  volumeCenterColor;
	private Color                  gainCenterColor;

	/// <summary>
	/// Set by slider listeners, preset loads and Mute; Update consumes and clears it.
	/// </summary>
	private bool valuesChanged = false; //to avoid updating ui every frame
	/// <summary>
	/// True while volume is above zero; flipped only by AnalyticsEffectsEnabled for the volume
	/// slider and reset by LoadPresetUserSettings.
	/// </summary>
	public bool EffectsAudible { get; private set; }
	public bool effectsAudible { get; private set; }
	private float hpFreq;
	private float lpFreq;

	private float angleRange;

	/// <summary>
	/// Guards HideMixerPanelToggleButton so the tween is not reversed when the button is already
	/// hidden.
	/// </summary>
	private bool buttonShowing          = false;
	/// <summary>
	/// True while the calibration sub-panel was opened through ShowInputCalibrationPanel; Update
	/// watches for that panel closing on its own.
	/// </summary>
	private bool calibrationPanelOn     = false;
	/// <summary>
	/// This field and numPresetChanges are reset by ShowPanel and reported by
	/// AnalyticsEventHidePanel.
	/// </summary>
	private float panelOpenedTime       = 0;
	private int numPresetChanges        = 0;
	private string currentInstrumentString;
	private Instrument currentInstrument;
	private string volumeKey;
	private string gainKey;
	private string presetKey;
	private float inputLevel;
	private bool clipping;
	private float lastClipTime;
	/// <summary>
	/// Set by EnableGuitarEffects and cleared by InitPianoMode; gates the next-preset button, the
	/// DisableVolume call on slider moves, and the preset name reported to analytics.
	/// </summary>
	private bool guitarEffectsEnabled = false;
	/// <summary>
	/// When true, shows the clipping bulb and advanced options button, fills DebugText, polls input
	/// level and applies filter frequencies.
	/// </summary>
	private bool debugMode            = false;

	/// <summary>
	/// Used to gray out the knobs while input calibration is open.
	/// </summary>
	public static Color GraySolid        = new Color32 (113, 116, 119, 255); //  #717477ff

	public PlaybackState PlaybackState { private get; set; }

	public bool AndroidDeviceHasHighLatency { private get; set; }

	/// <summary>
	/// The keyboard always counts as calibrated; other instruments depend on the stored calibration
	/// flag.
	/// </summary>
	private bool InputCalibrated => currentInstrument == Instrument.ElectricKeyboard || InputCalibrationSettings.HasCalibratedInput;

	private bool PanelActiveState
	{
		get { return MixerPanel.activeSelf; }
		set { if (MixerPanel != null) { MixerPanel.SetActive(value); } }
	}

	private bool IsForSynthesizedInstrument => currentInstrument == Instrument.ElectricKeyboard;

	/// <summary>
	/// Resting colors must be captured here, before any fade alters the images. Each listener
	/// ignores the value it is passed and lets OnSliderChanged read slider.value into the field
	/// given as out.
	/// </summary>
	void Start()
	{
		MixerPanel.SetActive(false);
		// Sets the knob sweep to 290 degrees, so the 0..1 knob range maps to 35..325 degrees.
		angleRange             = 290;
		volumeCenterColor = VolumeCenterFill.color;
		gainCenterColor = GainCenterFill.color;
		volumeRimColorForeground = VolumeFill.color;
		gainRimColorForeground   = GainFill.color;
		volumeRimColorBackground = VolumeRimBackground.color;
		gainRimColorBackground   = GainRimBackground.color;
		// Setting a slider's value from code also fires these listeners whenever the value
		// actually changes.
		volumeSlider.onValueChanged.AddListener (value => { OnSliderChanged (volumeSlider, out Volume);});
		gainSlider.onValueChanged.AddListener (value => { OnSliderChanged (gainSlider, out Gain);});
		hpFreqSlider.onValueChanged.AddListener (value => { OnSliderChanged(hpFreqSlider, out hpFreq);});
		lpFreqSlider.onValueChanged.AddListener (value => { OnSliderChanged(lpFreqSlider, out lpFreq);});
	}

	/// <summary>
	/// A positive value snaps knob colors back to resting. With guitar effects on, every move calls
	/// DisableVolume(true). Audibility is reported before the field is updated.
	/// </summary>
	private void OnSliderChanged (Slider slider, out float value)
	{
		if (slider.value > 0)
		{
			UncolorizeControls();
		}
		
		if (guitarEffectsEnabled)
		{
			guitarPresetController.DisableVolume (true);
		}
		AnalyticsEffectsEnabled (slider, (slider.value > 0));
		value = slider.value;
		valuesChanged = true;
	}

	/// <summary>
	/// Only the volume slider counts; it is matched by GameObject name. An event is sent only on a
	/// transition. For example, volume moving from 0.3 to 0.5 stays audible and returns early,
	/// while moving from 0.3 to 0 flips EffectsAudible to false and logs once.
	/// </summary>
	public void AnalyticsEffectsEnabled (Slider slider, bool effectsAreAudible)
	{
		if (slider.name != volumeSlider.name)
		{
			return;
		}
		if (effectsAreAudible && !EffectsAudible)
		{
			EffectsAudible = true;
		}
		else if (!effectsAreAudible && EffectsAudible)
		{
			EffectsAudible = false;
		}
		else
		{
			return;
		}
		MixerAnalytics.EffectsAudibleChanged (GetCurrentPresetEnumString (), EffectsAudible);
	}

	/// <summary>
	/// Builds storage keys from the lowercased instrument display string, so a display string
	/// "Guitar" would give "guitar_volume". For guitars, LoadPresetUserSettings later swaps
	/// volumeKey and gainKey for per-preset keys.
	/// </summary>
	void OnEnable()
	{
		currentInstrument = ProfileManager.CurrentInstrument;
		currentInstrumentString = currentInstrument.DisplayString ();
		volumeKey = currentInstrumentString.ToLower() + "_volume";
		gainKey   = currentInstrumentString.ToLower() + "_gain";
		presetKey = currentInstrumentString.ToLower() + "_preset";
		ClippingBulb.gameObject.SetActive (debugMode);
		advancedOptionsButton.gameObject.SetActive (debugMode);
	}

	/// <summary>
	/// The controller is created once and reused on later calls. Loading runs in this order:
	/// calibration, then preset, then that preset's knob values.
	/// </summary>
	public void InitGuitarMode()
	{
		if (guitarPresetController == null)
		{
			guitarPresetController = new GuitarPresetController();
		}

		LoadUserGuitarSettings();
		SetGuitarKnobs();
		if (debugMode)
		{
			// Debug mode only: reports the audio engine's rates and buffer sizes in DebugText.
			float inputSampleRate  = AudioEngine.Instance.RawInputSampleRate();
			int   inputBufferSize  = AudioEngine.Instance.InputBufferSize();
			float outputSampleRate = AudioEngine.Instance.OutputSampleRate();
			int   outputBufferSize = AudioEngine.Instance.OutputBufferSize();
			int   sampleRate       = AudioEngine.Instance.SampleRate();
			string debugString = string.Format ("Input rate: {0} Output Rate: {1} Sample rate: {2} Input buffer: {3} Output buffer: {4}", inputSampleRate, outputSampleRate, sampleRate, inputBufferSize, outputBufferSize);
			DebugText.GetComponent<Text>().text = debugString;
		}
	}

	/// <summary>
	/// The label uses the enum's ToString, not DisplayString, followed by " volume".
	/// </summary>
	public void InitPianoMode()
	{
		LoadPresetUserSettings();
		SetPianoKnobs();
		MixerInstrumentLabel.text = currentInstrument + " volume";
		guitarEffectsEnabled = false;
	}

	
	/// <summary>
	/// Called when guitar effects are enabled without calibrated input; it shows the hint and
	/// whitens the calibrate button.
	/// </summary>
	private void SuggestInputCalibration()
	{
		ShowHintBubble (true);
		ColorizeCalibrateButton (Color.white);
	}
	
	//preset loading
	private void LoadUserGuitarSettings () 
	{
		// LoadPresetUserSettings asks the controller for the current preset's keys, so InitPreset
		// in LoadInitialGuitarPreset has to run first.
		LoadCalibrationData();
		LoadInitialGuitarPreset();
		LoadPresetUserSettings();
	}

	/// <summary>
	/// Ignored until guitar effects are enabled. After switching, the new preset's stored knob
	/// values are loaded.
	/// </summary>
	public void NextPresetButtonClick()
	{
		if (!guitarEffectsEnabled)
		{
			return;
		}
		UncolorizeControls();
		guitarPresetController.NextPreset();
		LoadPresetUserSettings ();
	}
	/// <summary>
	/// Steps back one preset and loads the knob values stored for it.
	/// </summary>
	public void PreviousPresetButtonClick()
	{
		UncolorizeControls();
		guitarPresetController.PreviousPreset();
		LoadPresetUserSettings ();
	}

	/// <summary>
	/// For guitars, shows the preset name and hides Next on the last preset and Previous on the
	/// first.
	/// </summary>
	private void UpdateUI()
	{
		
		//update preset label and visibility of next/prev buttons
		if (!IsForSynthesizedInstrument)
		{
			MixerInstrumentLabel.text = guitarPresetController.CurrentPreset.PresetName;
			NextPresetButton.gameObject.SetActive (!guitarPresetController.IsLastPreset);
			PreviousPresetButton.gameObject.SetActive (!guitarPresetController.IsFirstPreset);
		}
		UpdateKnobValues();
	}

	/// <summary>
	/// Maps each 0..1 value to a rim fill and a dot position. For example, Volume 0.5 gives fill
	/// (0.5·304 + 28)/360 = 0.5 and an angle of 180, which puts the dot at (0, 50), straight up. HP
	/// and LP reuse the same angle mapping with the GainLength radius.
	/// </summary>
	private void UpdateKnobValues()
	{
		volumeSlider.value = Volume;
		gainSlider.value   = Gain;
		hpFreqSlider.value = hpFreq;
		lpFreqSlider.value = lpFreq;
		VolumeFill.fillAmount = FillAmount (Volume);
		GainFill.fillAmount   = FillAmount (Gain);
		float angleInDegrees = VolumeToAngle (Volume);
		float gainAngleInDegrees = VolumeToAngle (Gain);
		float hpFreqAngle = VolumeToAngle (hpFreq);
		float lpFreqAngle = VolumeToAngle (lpFreq);
		float knob_x, knob_y;
		calculateKnobPosition (out knob_x, out knob_y, angleInDegrees, VolLength);
		float volGain_x, volGain_y;
		calculateKnobPosition (out volGain_x, out volGain_y, gainAngleInDegrees, GainLength);
		float hp_x, hp_y;
		calculateKnobPosition(out hp_x, out hp_y, hpFreqAngle, GainLength);
		float lp_x, lp_y;
		calculateKnobPosition(out lp_x, out lp_y, lpFreqAngle, GainLength);
		VolumeKnobBlackDot.SetLocalPositionX (knob_x);
		VolumeKnobBlackDot.SetLocalPositionY (knob_y);
		GainKnobBlackDot.SetLocalPositionX (volGain_x);
		GainKnobBlackDot.SetLocalPositionY (volGain_y);
		HPFreqKnobBlackDot.SetLocalPositionX(hp_x);
		HPFreqKnobBlackDot.SetLocalPositionY(hp_y);
		LPFreqKnobBlackDot.SetLocalPositionX(lp_x);
		LPFreqKnobBlackDot.SetLocalPositionY(lp_y);
	}

	void Update()
	{
		// Applies audio parameters and redraws once per frame however many slider events arrived.
		if (valuesChanged)
		{
			AssignEffectParameters();
			UpdateUI();
			valuesChanged = false;
		}		

		// If the calibration panel deactivated itself while the flag is set, this runs the closing
		// branch: effects come back on, controls unlock and the flag clears.
		if (calibrationPanelOn && !InputCalibrationPanel.isActiveAndEnabled)
		{
			OnCalibrationButtonPress();
		}

		if (debugMode)
		{
			UpdateClippingIndicator();	
		}
		
	}

	/// <summary>
	/// Input level at or above 1 turns the bulb red and stamps the time. It returns to gray only
	/// after 2 seconds pass with no new clip.
	/// </summary>
	private void UpdateClippingIndicator()
	{
		inputLevel = AudioEngine.Instance.InputLevel();
		if (inputLevel >= 1)
		{
			clipping  = true;
			lastClipTime = Time.realtimeSinceStartup;
			ClippingBulb.color = Color.red;
		}
		else if (clipping && Time.realtimeSinceStartup - lastClipTime > 2)
		{
			clipping = false;
			ClippingBulb.color = Color.gray;
		}
	}

	/// <summary>
	/// The keyboard only takes volume. A guitar preset gets gain, then volume, and filter
	/// frequencies only in debug mode.
	/// </summary>
	private void AssignEffectParameters()
	{
		if (IsForSynthesizedInstrument)
		{
			AudioEngine.Instance.SetPlayerSynthVolume (Volume);
		}
		else
		{
			guitarPresetController.CurrentPreset.SetGain (Gain);
			guitarPresetController.CurrentPreset.AdjustVolume(Volume);
			if (debugMode)
			{
				guitarPresetController.CurrentPreset.SetHpFreq (hpFreq);
				guitarPresetController.CurrentPreset.SetLpFreq (lpFreq);
			}
		}
	}

	/// <summary>
	/// Searches the scene on each call and does nothing if no camera controller exists.
	/// </summary>
	private void UpdateBackgroundColor()
	{
		BackgroundSceneCameraController bgCameraController =
			FindObjectOfType<BackgroundSceneCameraController>();
		if (bgCameraController != null)
		{
			bgCameraController.multiplierColorChanger.UpdateColor();
		}
	}

	/// <summary>
	/// With no stored value, the keyboard starts at full volume (1) and guitar knobs start at 0.
	/// </summary>
	private float GetKnobPlayerPrefsValue (string key)
	{
		if (PlayerPrefs.HasKey (key))
		{
			return  PlayerPrefs.GetFloat (key);
		}
		
		return IsForSynthesizedInstrument ? 1f : 0f;
	}

	
	/// <summary>
	/// Falls back to the Feedthrough preset's name when nothing is stored.
	/// </summary>
	private string GetPreset (string key)
	{
		return PlayerPrefs.HasKey (key) ? PlayerPrefs.GetString (key) : GuitarPreset.Feedthrough.ToString();
	}


	/// <summary>
	/// Does nothing before InitGuitarMode creates the controller. The input mode is refreshed on
	/// every enable call, but the preset is only set up on an off-to-on transition. With
	/// forceVolume and a stored volume of 0, both knobs jump to 0.5. Update then writes them back
	/// to the sliders because LoadPresetUserSettings set valuesChanged.
	/// </summary>
	public void EnableGuitarEffects (bool active, bool forceVolume = false)
	{
		if (guitarPresetController == null)
		{
			return;
		}
		if (active)
		{
			if (InputCalibrated)
			{
				guitarPresetController.SetInputMode(InputMode.Calibrated);
			}
			else
			{
				SuggestInputCalibration();
				guitarPresetController.SetInputMode(InputMode.Default);
			}

			if (!guitarEffectsEnabled)
			{
				guitarPresetController.CurrentPreset.SetPreset();
				LoadPresetUserSettings();
				if (forceVolume && Math.Abs (Volume) < 0.001f)
				{
					Volume = 0.5f;
					Gain   = 0.5f;
				}

				AssignEffectParameters();
				guitarPresetController.DisableVolume (true);
				guitarEffectsEnabled = true;
			}
		}
		else
		{
			guitarPresetController.DisableVolume (false);
			guitarEffectsEnabled = false;
		}
	}

	/// <summary>
	/// The stored string is matched case-sensitively against the enum names before parsing, so an
	/// unknown string keeps Feedthrough instead of making Enum.Parse throw.
	/// </summary>
	private void LoadInitialGuitarPreset()
	{
		string presetFromKey = GetPreset (presetKey);
		var theEnum = GuitarPreset.Feedthrough;
		string[] guitarPresetNames = Enum.GetNames (typeof (GuitarPreset));
		foreach (string guitarPresetName in guitarPresetNames)
		{
			if (guitarPresetName == presetFromKey)
			{
				theEnum = (GuitarPreset) (int) Enum.Parse (typeof (GuitarPreset), presetFromKey);
				break;
			}
		}
		
		guitarPresetController.InitPreset (theEnum);
	}
	
	//change volume + gain based on last user settings based on current preset
	private void LoadPresetUserSettings (bool forceUpdate = false) 
	{
		// The keyboard uses its instrument-wide volume key. Guitars read per-preset volume and
		// gain keys from the controller. Assigning slider values here fires the listeners when
		// values differ. numPresetChanges counts every call, including initial loads and effect
		// enables.
		if (currentInstrument == Instrument.ElectricKeyboard)
		{
			volumeKey = currentInstrumentString.ToLower() + "_volume";
		}
		else
		{
			volumeKey = guitarPresetController.GetPresetVolumeKey();
			gainKey = guitarPresetController.GetPresetGainKey();
			Gain = GetKnobPlayerPrefsValue (gainKey);
			gainSlider.value = Gain;
		}
		
		Volume = GetKnobPlayerPrefsValue (volumeKey);
		volumeSlider.value = Volume;
		EffectsAudible = (Volume > 0);
		valuesChanged = true;
		
		numPresetChanges++;
	}
	
	/// <summary>
	/// A null color fades back to the resting center colors. Each call starts a new coroutine.
	/// </summary>
	public void ColorizeControls (Color? color = null)
	{
		fadeControlColorCr = FadeColor (color);
		StartCoroutine (fadeControlColorCr);
	}

	/// <summary>
	/// Restores resting colors instantly, with no fade.
	/// </summary>
	private void UncolorizeControls()
	{
		VolumeCenterFill.color = volumeCenterColor;
		GainCenterFill.color   = gainCenterColor;
		VolumeFill.color = volumeRimColorForeground;
		GainFill.color   = gainRimColorForeground;
		VolumeRimBackground.color = volumeRimColorBackground;
		GainRimBackground.color = gainRimColorBackground;
	}

	/// <summary>
	/// Pushes zeros to the audio path and persists them before releasing the controller's volume
	/// hold. valuesChanged makes the knobs redraw at zero.
	/// </summary>
	public void Mute()
	{
		Volume = 0.0f;
		Gain = 0.0f;
		AssignEffectParameters();
		SaveCurrentPreset ();
		if (guitarPresetController != null)
		{
			guitarPresetController.DisableVolume (false);
		}
		valuesChanged = true;
	}

	
	/// <summary>
	/// The piano has no gain knob, so the volume knob is centered. SetGuitarKnobs moves it 100
	/// units left to sit beside the gain knob.
	/// </summary>
	private void SetPianoKnobs()
	{
		GainKnob.gameObject.SetActive (false);
		NextPresetButton.gameObject.SetActive (false);
		PreviousPresetButton.gameObject.SetActive (false);
		VolumeKnob.SetLocalPositionX (0);
	}

	private void SetGuitarKnobs()
	{
		GainKnob.gameObject.SetActive(true);
		NextPresetButton.gameObject.SetActive (true);
		PreviousPresetButton.gameObject.SetActive (true);
		VolumeKnob.SetLocalPositionX (-100);
	}

	/// <summary>
	/// The tween keeps the current X. When animated, the panel first snaps to the initial Y and
	/// then tweens down by the delta, so with delta 100 it goes from 415 to 315. Without animation
	/// it moves down from wherever it is.
	/// </summary>
	public void ShowMixerPanelToggleButton (bool animate = true)
	{
		PanelButton.SetActive (true);
		ShowPanelTween.from.x = ShowPanelTween.to.x = GetComponent<RectTransform>().localPosition.x;
		RectTransform panelRectTransform = GetComponent<RectTransform>();
		if (animate)
		{
			GetComponent<RectTransform>().SetLocalPositionY (PanelInitialPositionY);
			ShowPanelTween.from.y = PanelInitialPositionY;
			ShowPanelTween.to.y   = panelRectTransform.localPosition.y - panelVisiblePositionDelta;
			ShowPanelTween.PlayForward();
		}
		else
		{
			panelRectTransform.SetLocalPositionY (panelRectTransform.localPosition.y - panelVisiblePositionDelta);
		}
		buttonShowing = true;
	}


	/// <summary>
	/// Returns early if the button is not showing. Closes the mixer panel along with the button.
	/// </summary>
	private void HideMixerPanelToggleButton (bool animate = true)
	{
		if (!buttonShowing)
		{
			return;
		}
		if (animate)
		{
			ShowPanelTween.PlayReverse();
		}
		else
		{
			ShowPanelTween.ResetToBeginning();
			GetComponent<RectTransform>().SetLocalPositionY (PanelInitialPositionY);
		}

		if (MixerPanel.activeSelf)
		{
			HidePanel();
		}

		buttonShowing = false;
	}

	/// <summary>
	/// Clears buttonShowing, so a later HideMixerPanelToggleButton returns early.
	/// </summary>
	public void DisableMixerPanelToggleButton()
	{
		if (PanelButton != null)
		{
			ShowPanelTween.ResetToBeginning();
			PanelButton.SetActive (false);
		}
		buttonShowing = false;
	}

	/// <summary>
	/// Stores the delta and moves straight to the visible position, so a value of 120 gives Y =
	/// 295.
	/// </summary>
	public void SetPanelVisiblePosition (float value)
	{
		panelVisiblePositionDelta = value;
		gameObject.transform.SetLocalPositionY (PanelInitialPositionY - value);
	}

	/// <summary>
	/// The vector packs three X positions: component 0 for this object, 1 for the triangle, 2 for
	/// the mixer panel.
	/// </summary>
	public void SetPanelObjectPositions (Vector3 positions)
	{
		GetComponent<RectTransform>().SetLocalPositionX (positions[0]);
		Triangle.SetLocalPositionX (positions[1]);
		MixerPanel.GetComponent<RectTransform>().SetLocalPositionX (positions[2]);
	}

	/// <summary>
	/// Showing only happens while playback is Playing; hiding happens in any state.
	/// </summary>
	public void ShowSynthVolumeMixerButton(bool show)
	{
		if (show)
		{
			if (PlaybackState == PlaybackState.Playing)
			{
				ShowMixerPanelToggleButton();			
			}
		}
		else
		{
			HideMixerPanelToggleButton();			
		}
	}


	/// <summary>
	/// The state is always stored. Button changes are skipped while the keyboard is in finger
	/// calibration, and states other than Playing or Paused leave the button alone.
	/// </summary>
	public void OnPlayStatusChanged (PlaybackState playStatus)
	{
		PlaybackState = playStatus;
		if (ProfileManager.CurrentInstrument != Instrument.ElectricKeyboard || !PianoFingerSetupCalibration.InPianoFingerCalibration)
		{
			if (playStatus == PlaybackState.Playing)
			{
				ShowMixerPanelToggleButton();			
			}
			else if (playStatus == PlaybackState.Paused)
			{
				HideMixerPanelToggleButton();			
			}
		}
	}

	/// <summary>
	/// Toggles the panel. Devices flagged as high latency get a popup instead of the panel.
	/// </summary>
	public void OnButtonPress()
	{
		if (!MixerPanel.activeSelf)
		{
			if (AndroidDeviceHasHighLatency)
			{
				GenericChoicePopup.Show ("Amp disabled", 
					"Your device isn’t fast enough to run virtual amp - to hear your electric guitar you can play with one headphone off or try another device.", 
					new[] {"OK"}, null, false);
			}
			else
			{
				ShowPanel();
			}
		}
		else
		{
			HidePanel();
		}
	}

	/// <summary>
	/// Resets the per-opening analytics counters and timer, and fades the background camera color
	/// toward gray.
	/// </summary>
	public void ShowPanel()
	{
		BackgroundSceneCameraController bgCameraController =
			FindObjectOfType<BackgroundSceneCameraController>();
		if (bgCameraController != null)
		{
			bgCameraController.multiplierColorChanger.BeginFade (Color.gray);
		} 
		MixerPanel.SetActive (true);
		PanelButtonCircle.color = Colors.Green;
		PanelButtonSpeaker.color = Color.black;
		InputCalibrationPanel.ResetTweens();
		calibrationPanelOn = false;
		numPresetChanges = 0;
		panelOpenedTime  = Time.realtimeSinceStartup;
		MixerAnalytics.MixerPanelOpened();
	}

	/// <summary>
	/// Colors reset even when already closed. Saving and analytics run before deactivation and only
	/// if the panel was open.
	/// </summary>
	public void HidePanel()
	{
		UncolorizeControls();
		if (!MixerPanel.activeSelf)
		{
			return;
		}
		UpdateBackgroundColor();
		ColorizeCalibrateButton (Color.white);
		InputCalibrationPanel.HidePanel (true);
		PanelButtonCircle.color  = Color.black;
		PanelButtonSpeaker.color = Color.white;
		SaveCurrentPreset();
		AnalyticsEventHidePanel();
		MixerPanel.SetActive (false);
	}
	
	/// <summary>
	/// Pushes stored calibration gain and noise floor into the effects manager.
	/// </summary>
	private void LoadCalibrationData()
	{
		AudioEffectsManager.SetInputGain(InputCalibrationSettings.UserInputGain);
		AudioEffectsManager.SetNoiseFloor(InputCalibrationSettings.UserInputNoiseFloor);
	}
	
	/// <summary>
	/// Time the panel stayed open, measured from ShowPanel.
	/// </summary>
	private void AnalyticsEventHidePanel()
	{
		float timeOpened = Time.realtimeSinceStartup - panelOpenedTime;
		MixerAnalytics.MixerPanelClosed (numPresetChanges, timeOpened, EffectsAudible, Volume, Gain);
	}

	/// <summary>
	/// Reports "Piano" for the keyboard, "NoPreset" while guitar effects are off, and otherwise the
	/// preset enum name.
	/// </summary>
	public string GetCurrentPresetEnumString()
	{
		if (IsForSynthesizedInstrument)
		{
			return "Piano";
		}
		return guitarEffectsEnabled ? guitarPresetController.CurrentPresetEnum.ToString() : "NoPreset"; 
	}

	
	/// <summary>
	/// Guitars store the preset name under presetKey and let the controller save its values. The
	/// keyboard stores only its volume.
	/// </summary>
	private void SaveCurrentPreset()
	{
		if (currentInstrument != Instrument.ElectricKeyboard)
		{
			PlayerPrefs.SetString (presetKey, guitarPresetController.CurrentPresetEnum.ToString());
			guitarPresetController.SavePreset();
		}
		else
		{
			SavePianoVolumeSetting();
		}
	}

	private void SavePianoVolumeSetting()
	{
		PlayerPrefs.SetFloat (volumeKey, Volume);
	}

	// button presses from the Mixer UI
	public void OnAudioSetupButtonPress()
	{
		// Closes calibration first, which unlocks and recolors the controls, then saves before
		// opening audio setup.
		if (InputCalibrationPanel.isActiveAndEnabled)
		{
			ShowInputCalibrationPanel (false);
		}
		SaveCurrentPreset ();
		AudioSetupMenuPage.Show();
	}

	public void ShowCalibrationButton (bool show)
	{
		CalibrateButton.SetActive (show);
	}

	/// <summary>
	/// Opening calibration turns effects off and saves. Closing turns them back on and forces a 0.5
	/// default volume if input is now calibrated.
	/// </summary>
	public void OnCalibrationButtonPress()
	{
		if (!calibrationPanelOn)
		{
			EnableGuitarEffects (false);
			SaveCurrentPreset();
			ShowInputCalibrationPanel (true);
		}
		else
		{
			EnableGuitarEffects (true, InputCalibrated);
			ShowInputCalibrationPanel(false);
		}
	} 

	/// <summary>
	/// Opening fades the knobs to gray, turns the button green, hides the hint and locks the
	/// controls. Closing fades the knobs back to their resting colors.
	/// </summary>
	private void ShowInputCalibrationPanel (bool show)
	{
		if (show)
		{
			InputCalibrationPanel.ShowPanel();	
			ColorizeControls(GraySolid);
			ColorizeCalibrateButton (Colors.Green);
			ShowHintBubble (false);
		}
		else
		{
			InputCalibrationPanel.HidePanel (false);	
			ColorizeCalibrateButton (Color.white);
			ColorizeControls();
		}
		LockControls (show);
		calibrationPanelOn = show;
	}

	private void ShowHintBubble (bool show)
	{
		HintBubble.SetActive (show);
	}

	/// <summary>
	/// Unity's GetComponentsInChildren includes the object itself, so the loop recolors the
	/// button's own image as well as its children.
	/// </summary>
	public void ColorizeCalibrateButton (Color color)
	{ 
		CalibrateButton.GetComponent<Image>().color = color; 
		Image[] images = CalibrateButton.GetComponentsInChildren<Image>();
		foreach (Image alsoColor in images)
		{
			alsoColor.color = color;
		}
	}

	/// <summary>
	/// Disables the volume and gain slider components and the preset buttons; the HP and LP sliders
	/// are left untouched.
	/// </summary>
	public void LockControls (bool locked)
	{
		volumeSlider.enabled = !locked;
		gainSlider.enabled   = !locked;
		NextPresetButton.interactable = !locked;
		PreviousPresetButton.interactable = !locked;
	}
	

	public void OnAdvancedOptionsButtonPress()
	{
		if (AdvancedOptionsPanel.activeSelf)
		{
			AdvancedOptionsPanel.SetActive (false);
		}
		else
		{
			AdvancedOptionsPanel.SetActive (true);
		}
	}

	/// <summary>
	/// Linear map from value to degrees: 0 gives 35, 0.25 gives 107.5, 1 gives 325.
	/// </summary>
	private float VolumeToAngle (float val)
	{
		float angleInDegrees  = val * angleRange + AngleMin;
		return angleInDegrees;
	}

	/// <summary>
	/// The fill spans 304 degrees past a 28 degree offset; see AngleMinFill.
	/// </summary>
	private float FillAmount (float val)
	{
		float fillRange = 360 - (AngleMinFill * 2);
		float fillAmount = (val * fillRange) / 360 + AngleMinFill / 360;
		return fillAmount;
	}

	/// <summary>
	/// Angles run clockwise from straight down: 90 is left, 180 is up, 270 is right. Each branch
	/// reduces the angle to an offset inside its quadrant. For example, 107.5 gives offset 17.5 and
	/// (−cos, sin)·50 ≈ (−47.7, 15.0).
	/// </summary>
	private void calculateKnobPosition (out float knob_x, out float knob_y, float angleInDegrees, float bigR)
	{
		if (angleInDegrees >= AngleMin && angleInDegrees < 90)
		{
			angleInDegrees = 90 - angleInDegrees;
			knob_x         = -Mathf.Cos (angleInDegrees * Mathf.PI / 180);
			knob_y         = -Mathf.Sin (angleInDegrees * Mathf.PI / 180);
		}
		else if (angleInDegrees >= 90 && angleInDegrees < 180)
		{
			angleInDegrees = angleInDegrees - 90;
			knob_x         = -Mathf.Cos (angleInDegrees * Mathf.PI / 180);
			knob_y         = Mathf.Sin (angleInDegrees * Mathf.PI / 180);
		}
		else if (angleInDegrees >= 180 && angleInDegrees <= 270)
		{
			angleInDegrees = 270 - angleInDegrees;
			knob_x         = Mathf.Cos (angleInDegrees * Mathf.PI / 180);
			knob_y         = Mathf.Sin (angleInDegrees * Mathf.PI / 180);
		}
		else
		{
			angleInDegrees = angleInDegrees - 270;
			knob_x         = Mathf.Cos (angleInDegrees * Mathf.PI / 180);
			knob_y         = -Mathf.Sin (angleInDegrees * Mathf.PI / 180);
		}

		knob_x = knob_x * bigR;
		knob_y = knob_y * bigR;
	}

	/// <summary>
	/// Snapshots the current colors as start points; these locals shadow the resting-color fields.
	/// Rim backgrounds fade to the target color at alpha 63/255. elapsed rises by three times
	/// smoothDeltaTime per frame, so the fade takes about a third of a second. Color.Lerp clamps
	/// the last step at 1.
	/// </summary>
	IEnumerator FadeColor (Color? color = null)
	{		
		Color volumeCenterColor = VolumeCenterFill.color;
		Color gainCenterColor = GainCenterFill.color;
		Color volumeRimColorBackground = VolumeRimBackground.color;
		Color gainRimColorBackground = GainRimBackground.color;
		
		float elapsed = 0;
		Color volume;
		Color gain;
		if (color == null)
		{
			// this. reaches the resting-color fields hidden by the locals above.
			volume = this.volumeCenterColor;
			gain = this.gainCenterColor;
		}
		else
		{
			volume = (Color) color;
			gain = (Color) color;
		}

		Color volumeBackground = volume;
		volumeBackground.a = 63f / 255f;
		Color gainBackground = gain;
		gainBackground.a = 63f / 255f;
		while (elapsed < 1)
		{
			elapsed += Time.smoothDeltaTime * 3;
			Color lerpedVolumeCenterColor = Color.Lerp (volumeCenterColor, volume, elapsed);
			Color lerpgGainCenterColor    = Color.Lerp (gainCenterColor, gain, elapsed);
			Color lerpedVolumeRimBackgroundColor = Color.Lerp (volumeRimColorBackground, volumeBackground, elapsed);
			Color lerpedGainRimBackgroundColor = Color.Lerp (gainRimColorBackground, gainBackground, elapsed);
			VolumeCenterFill.color = lerpedVolumeCenterColor;
			GainCenterFill.color = lerpgGainCenterColor;
			VolumeRimBackground.color = lerpedVolumeRimBackgroundColor;
			GainRimBackground.color = lerpedGainRimBackgroundColor;
			// The filled rims follow the center color, not the rim background.
			VolumeFill.color = lerpedVolumeCenterColor;
			GainFill.color   = lerpgGainCenterColor;
			yield return null;
		}
	}
}
