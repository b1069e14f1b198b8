/*
 * Drives a voice mixer panel: a volume knob tied to the shared mixer volume, a guide-vocals knob
 * for multi-track songs, and four mutually exclusive reverb buttons. Start decides which controls
 * show from the mixer configuration and the injected track, wires listeners and reactive
 * subscriptions that are disposed with the component, and, on mobile, re-checks the volume and
 * reverb controls whenever audio inputs change.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using System;

/// <summary>
/// Allows user to change the volume of a voice part, choose different feedthrough and reverb modes
/// </summary>
public class VoiceMixer : MixerBase
{
    [SerializeField, Header("Knobs")]
    MixerKnob volumeKnob;
    [SerializeField]
    MixerKnob guideVocalsKnob;
    [SerializeField, Header("Reverb")]
    GameObject reverbParent;
    [SerializeField]
    Text reverbTitle;
    [SerializeField]
    ToggleableButton roomButton;
    [SerializeField]
    ToggleableButton clubButton;
    [SerializeField]
    ToggleableButton arenaButton;
    [SerializeField]
    ToggleableButton cathedralButton;

    /// <summary>
    /// Null when no track is bound; every guide-vocals path checks it.
    /// </summary>
    IMixableAudioTrack mixableAudioTrack;

    public override Slider VolumeSlider { get { return volumeKnob.Slider; } }
    public Slider GuideVocalsSlider { get { return guideVocalsKnob.Slider; } }

    [Inject]
    public void Initialize([InjectOptional]IMixableAudioTrack track)
    {
        mixableAudioTrack = track;
    }

    void Start()
    {
        // With the mixer off, the volume knob and reverb buttons are hidden and the reverb
        // callbacks are never wired.
        if (!MixerConfiguration.IsMixerEnabled)
            HideFeedthroughDependentControls();
        else
        {
            ToggleFeedthroughControls();

            // Only the button of the current preset is turned on here; the others keep their
            // initial state.
            switch (AudioEffectsManager.GetReverbPreset())
            {
                case AudioEffectsManager.FeedthroughReverb.PresetId.Room:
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
                default:
                case AudioEffectsManager.FeedthroughReverb.PresetId.Off:
                    break;
            }

            roomButton.SetClickCallback(() => SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Room));
            clubButton.SetClickCallback(() => SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Club));
            arenaButton.SetClickCallback(() => SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Arena));
            cathedralButton.SetClickCallback(() => SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId.Cathedral));
        }

        if (PlatformDefines.Mobile && SingletonBehaviour<PlatformAudioManager>.Instance != null)
        {
            var audioManager = SingletonBehaviour<PlatformAudioManager>.Instance;
            audioManager.InputsChanged += InputDeviceUpdated;
            // AddTo(this) removes the handler when this component is destroyed, so the manager
            // stops calling it.
            Disposable.Create(() => audioManager.InputsChanged -= InputDeviceUpdated).AddTo(this);
        }

        InstrumentMixerAnalytics.InstrumentMixerOpened();

        volumeKnob.Slider.onValueChanged.AddListener(_ =>
        {
            // The slider writes the shared volume; the subscription below then pushes that value,
            // and changes made elsewhere, back onto the knob.
            MixerConfiguration.Volume.Value = OnSliderChanged(volumeKnob.Slider);
        });

        guideVocalsKnob.Slider.onValueChanged.AddListener(_ =>
        {
            if (mixableAudioTrack != null)
            {
                // Reads the volume back from the track, so the knob shows what the track actually
                // kept.
                mixableAudioTrack.LeadTrackVolume = OnSliderChanged(guideVocalsKnob.Slider);
                guideVocalsKnob.UpdateValue(mixableAudioTrack.LeadTrackVolume);
            }
        });

        InitializeKnobValues();

        // A UniRx ReactiveProperty sends its current value on subscribe, so the knob is also set
        // right away.
        MixerConfiguration.Volume.Subscribe(volumeKnob.UpdateValue).AddTo(this);

        if (mixableAudioTrack == null || !mixableAudioTrack.IsMixableMultiTrack)
            HideMixableMultiTrackControls();

        // Set every time the panel starts, whatever value it had before.
        MixerConfiguration.MuteOnFeedback = true;

        if (MixerConfiguration.GuitarEffectsEnabled && !MixerConfiguration.InputCalibrated)
            SuggestInputCalibration();

        if (MixerConfiguration.Muted.Value)
            ColorizeControls(Colors.Red);

        // Only colours the controls red on mute; unmuting does not restore them.
        MixerConfiguration.Muted.Subscribe(m =>
        {
            if (m)
                ColorizeControls(Colors.Red);
        }).AddTo(this);

        AdvancedOptionsButton.gameObject.SetActive(DebugMode);
    }

    public override void InitializeKnobValues()
    {
        if (volumeKnob.Slider != null)
            volumeKnob.UpdateValue(MixerConfiguration.Volume.Value);

        // Guide vocals are set only for a multi-track song; otherwise the knob keeps its value and
        // Start hides it.
        if (guideVocalsKnob.Slider != null && mixableAudioTrack != null && mixableAudioTrack.IsMixableMultiTrack)
            guideVocalsKnob.UpdateValue(mixableAudioTrack.LeadTrackVolume);
    }

    public override void ColorizeControls(Color? something = null)
    {
        volumeKnob.FadeColor(something);
        guideVocalsKnob.FadeColor(something);
    }

    public override void LockControls(bool locked)
    {
        // Disabling the Slider components stops user input while leaving the knobs visible.
        volumeKnob.Slider.enabled = !locked;
        guideVocalsKnob.Slider.enabled = !locked;
    }

    public void SetGuideVocalsVolume(float volume)
    {
        // Ignored while the knob is inactive, for example after Start hid it for a song without
        // multiple tracks.
        if (guideVocalsKnob.isActiveAndEnabled)
            guideVocalsKnob.UpdateValue(volume);
    }

    void SetReverbMode(AudioEffectsManager.FeedthroughReverb.PresetId id)
    {
        // Clicking the active preset turns reverb off: with Club set, clicking Club stores Off and
        // clears all four buttons; clicking Arena instead stores Arena and leaves only Arena on.
        if (id == AudioEffectsManager.GetReverbPreset())
            id = AudioEffectsManager.FeedthroughReverb.PresetId.Off;

        AudioEffectsManager.SetReverbPreset(id);

        // Each case sets all four buttons, so at most one stays on after any click.
        switch (id)
        {
            case AudioEffectsManager.FeedthroughReverb.PresetId.Room:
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
            default:
                roomButton.SetButtonActivated(false);
                clubButton.SetButtonActivated(false);
                arenaButton.SetButtonActivated(false);
                cathedralButton.SetButtonActivated(false);
                break;
        }
    }

    void HideMixableMultiTrackControls()
    {
        guideVocalsKnob.gameObject.SetActive(false);
    }

    void HideFeedthroughDependentControls()
    {
        if (volumeKnob.Slider != null)
            volumeKnob.gameObject.SetActive(false);

        if (reverbParent != null)
            reverbParent.SetActive(false);
    }

    void ShowFeedthroughDependentControls()
    {
        if (volumeKnob.Slider != null)
            volumeKnob.gameObject.SetActive(true);

        if (reverbParent != null)
            reverbParent.SetActive(true);
    }

    void ToggleFeedthroughControls()
    {
        // Called from Start and on every input change; the show or hide decision here depends only
        // on the FX panel flag.
        if (MixerConfiguration.IsFxVolumeControlPanelEnabled)
            ShowFeedthroughDependentControls();
        else
            HideFeedthroughDependentControls();
    }

    /// <summary>
    /// The device list argument is ignored; any input change re-runs the panel check.
    /// </summary>
    void InputDeviceUpdated<DeviceList>(DeviceList _)
    {
        ToggleFeedthroughControls();
    }

}
