/*
 * Shows the adaptive mode playback speed on a slider. Show creates and opens the page, and Hide
 * closes it only if an instance exists. When enabled, the page switches itself off unless adaptive
 * mode is valid; otherwise it snaps the indicator to the current speed, then animates it every
 * frame.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using Zenject;

// Basic UI for the user trainer mode elements 
public class AdaptiveModeUI : MenuPage<AdaptiveModeUI>
{
    [SerializeField] private AdaptiveSpeedIndicator speedIndicator;

    private const float SlowestPlaybackSpeed = 0.25f;
    private const float HighestPlaybackSpeed = 1.25f;

    private AdaptiveModeUIInstanceData args;
    private VoiceEvaluator voiceEvaluator;
    private IBackingTrackStateProvider backingTrackStateProvider;

    [Inject]
    void Initialize(IBackingTrackStateProvider backingTrackStateProvider)
    {
        // OnEnable and Update both read this provider, and only this injected method sets it.
        this.backingTrackStateProvider = backingTrackStateProvider;
    }

    public static void Show()
    {
        CreateInstance(null).Open();
    }

    public static void Hide()
    {
        if (Instance == null)
            return;

        Instance.Close();
    }

    private void OnEnable()
    {
        if (!AdaptiveMode.ValidAdaptiveMode())
        {
            gameObject.SetActive(false);
            return;
        }

        // Passing true snaps the slider to the current speed instead of animating it.
        speedIndicator.UpdateSliderValue((float)backingTrackStateProvider.PlaybackSpeed, true);
    }

    // Update indicators
    private void Update()
    {
        // The indicator ignores speeds that map to its current slider target, so calling it every
        // frame restarts the animation only when the speed band changes.
        UpdateSpeedIndicator(backingTrackStateProvider.PlaybackSpeed);
    }

    private void UpdateSpeedIndicator(double speed)
    {
        speedIndicator.UpdateSliderValue((float)speed);
    }
}
