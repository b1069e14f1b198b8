/*
 * Drives the voice mixer panel. Initialize stores the mixer configuration and audio track, hides
 * the guide vocal knob when the track is not a mixable multitrack, and shows or hides the
 * feedthrough slider and reverb group from the configuration. Start must come after Initialize,
 * since it reads the stored configuration. When the mixer is enabled, Start marks the current
 * reverb preset and wires the four reverb buttons to SetReverbMode; otherwise it hides the
 * feedthrough controls. On mobile it also listens for input device changes, which re-apply the
 * configuration's feedthrough visibility, and OnDestroy stops listening.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoiceMixerPanel : MonoBehaviour
{
    public RectTransform GuideVocalKnob;
    public RectTransform FeedthroughVolumeKnob;
    public RectTransform FeedthroughVolumeKnobBlackDot;
    public RectTransform GuideVocalKnobBlackDot;
    public GameObject CalibrateButton;
    public GameObject HintBubble;

    public Text MixerInstrumentLabel;

    public Image FeedthroughVolumeCenterFill;
    public Image GuideVocalVolumeCenterFill;

    public Image FeedthroughVolumeFill;
    public Image GuideVocalVolumeFill;

    public Image FeedthroughVolumeRimBackground;
    public Image GuideVocalVolumeRimBackground;

    public Slider FeedthroughVolumeSlider;
    public Slider GuideVocalVolumeSlider;


    [Header("Reverb")]
    [SerializeField]
    private GameObject reverbParent;

    [SerializeField]
    private Text reverbTitle;

    [SerializeField]
    private ToggleableButton roomButton;

    [SerializeField]
    private ToggleableButton clubButton;

    [SerializeField]
    private ToggleableButton arenaButton;

    [SerializeField]
    private ToggleableButton cathedralButton;

    public RectTransform ControlsTransform;
    public RectTransform KnobsTransform;
    public RectTransform ButtonsTransform;
    public GameObject AudioSetupButton;
    public GameObject CalibrationButton;

    /// <summary>
    /// Null until Initialize runs; Start and ToggleFeedthroughControls read it without a check.
    /// </summary>
    private MixerConfiguration mixerConfiguration;
    private MixableAudioTrack mixableAudioTrack;

    public void Initialize(MixerConfiguration configuration, MixableAudioTrack mixableTrack)
    {
        mixerConfiguration = configuration;
        mixableAudioTrack = mixableTrack;

        // A missing track is treated the same as a track that is not a mixable multitrack.
        if (mixableAudioTrack == null || !mixableAudioTrack.IsMixableMultiTrack)
        {
            HideMixableMultiTrackControls();
        } 

        // Runs whatever the track is, so feedthrough visibility is set before Start; Start may
        // still hide these controls when the mixer is disabled.
        ToggleFeedthroughControls();
    }

    private void Start()
    {
        if (mixerConfiguration.IsMixerEnabled)
        {
            // Only the button matching the stored preset is activated; the rest keep whatever
            // state they already show, and Off activates none.
            switch (AudioEffectsManager.GetReverbPreset())
            {
                case AudioEffectsManager.FeedthroughReverb.PresetId.SmallRoom:
                    roomButton.SetButtonActivated(true);
                    break;
                case AudioEffectsManager.FeedthroughReverb.PresetId.Club:
                    clubButton.SetButtonActivated(true);
                    break;
                case AudioEffectsManager.FeedthroughReverb.PresetId.Arena:
                    arenaButton.SetButtonActivated(true);
                    break;
                case AudioEffectsManager.FeedthroughReverb.PresetId.Cathedral:
                    cathedralButton.SetButtonActivated(true);
                    break;
                case AudioEffectsManager.FeedthroughReverb.PresetId.Off:
                default:
                    break;
            }

            // Each callback passes its own preset, and SetReverbMode decides whether that means
            // switching to it or turning reverb off.
            roomButton.SetClickCallback(() => {
                SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.SmallRoom);
            });

            clubButton.SetClickCallback(() => {
                SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Club);
            });

            arenaButton.SetClickCallback(() => {
                SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Arena);
            });

            cathedralButton.SetClickCallback(() => {
                SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Cathedral);
            });
        } 
        else
        {
            HideFeedthroughDependentControls();
        }

        // Non-mobile builds never subscribe, so their feedthrough controls change only through
        // Initialize and Start.
        if (PlatformDefines.Mobile)
        {
            var platformAudio = PlatformAudioManager.Instance;
            if (platformAudio != null)
            {
                // The handler is added only on mobile and only if the manager exists; OnDestroy
                // removes it.
                platformAudio.InputsChanged += InputDeviceUpdated;
            }
        }
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added leaves a C# event unchanged, so this has no
        // effect where Start never subscribed.
        if (PlatformAudioManager.Instance != null)
            PlatformAudioManager.Instance.InputsChanged -= InputDeviceUpdated;
    }

    public void SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId preset)
    {
        // Choosing the preset already in use turns reverb off, so each button works as a toggle:
        // with Club stored, tapping Club sets Off and clears all four buttons.
        if (preset == AudioEffectsManager.GetReverbPreset())
        {
            preset = AudioEffectsManager.FeedthroughReverb.PresetId.Off;
        }

        AudioEffectsManager.SetReverbPreset(preset);

        // After this switch at most one of the four buttons shows as active, matching the preset
        // just stored.
        switch (preset)
        {
            case AudioEffectsManager.FeedthroughReverb.PresetId.SmallRoom:
                roomButton.SetButtonActivated(true);
                clubButton.SetButtonActivated(false);
                arenaButton.SetButtonActivated(false);
                cathedralButton.SetButtonActivated(false);
                break;
            case AudioEffectsManager.FeedthroughReverb.PresetId.Club:
                roomButton.SetButtonActivated(false);
                clubButton.SetButtonActivated(true);
                arenaButton.SetButtonActivated(false);
                cathedralButton.SetButtonActivated(false);
                break;
            case AudioEffectsManager.FeedthroughReverb.PresetId.Arena:
                roomButton.SetButtonActivated(false);
                clubButton.SetButtonActivated(false);
                arenaButton.SetButtonActivated(true);
                cathedralButton.SetButtonActivated(false);
                break;
            case AudioEffectsManager.FeedthroughReverb.PresetId.Cathedral:
                roomButton.SetButtonActivated(false);
                clubButton.SetButtonActivated(false);
                arenaButton.SetButtonActivated(false);
                cathedralButton.SetButtonActivated(true);
                break;
            case AudioEffectsManager.FeedthroughReverb.PresetId.Off:
                roomButton.SetButtonActivated(false);
                clubButton.SetButtonActivated(false);
                arenaButton.SetButtonActivated(false);
                cathedralButton.SetButtonActivated(false);
                break;
            default:
                break;
        }
    }

    private void HideMixableMultiTrackControls()
    {
        // Only the guide vocal knob is hidden; its slider and fills stay as they are.
        GuideVocalKnob.gameObject.SetActive(false);
    }

    private void HideFeedthroughDependentControls()
    {
        // These serialized references may be unassigned, so each is checked before use.
        if (FeedthroughVolumeSlider != null)
        {
            FeedthroughVolumeSlider.gameObject.SetActive(false);
        }

        if (reverbParent != null)
        {
            reverbParent.SetActive(false);
        }
    }

    private void ShowFeedthroughDependentControls()
    {
        if (FeedthroughVolumeSlider != null)
        {
            FeedthroughVolumeSlider.gameObject.SetActive(true);
        }

        if(reverbParent != null) {
            reverbParent.SetActive(true);
        }
    }

    private void ToggleFeedthroughControls()
    {
        // The configuration flag alone decides visibility here; whether the mixer is enabled is
        // not checked.
        if (mixerConfiguration.IsFxVolumeControlPanelEnabled)
        {
            ShowFeedthroughDependentControls();
        }
        else
        {
            HideFeedthroughDependentControls();
        }
    }

    /// <summary>
    /// The device list is ignored; any input change simply re-applies the configuration's
    /// feedthrough visibility.
    /// </summary>
    private void InputDeviceUpdated<DeviceList>(DeviceList ports)
    {
        ToggleFeedthroughControls();
    }
}
