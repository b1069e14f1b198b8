/*
 * Routes gameplay, tuner, tuning-tutorial, audio-device, MIDI and audio-feedback events to one
 * status notification panel and its UI component. The injected method and Awake subscribe each
 * source to a handler that either passes a message to the UI or updates the flags inGameplay,
 * tuningMode and activateNotifications. Restarting a song or entering the tuner arms activation
 * and stamps statusChangedTime, and Update then applies the pending state once ActivationDelayTime
 * has passed outside import preview mode. Stopping or ending a song, or leaving the tuner outside
 * a song, deactivates the panel again. The UI component is held in a static field, so other code
 * reads it through NotifierUI.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;

public class GameplayStatusNotifierController : MonoBehaviour
{
    /// <summary>
    /// Values written to the UI's SortingOrder; MainGameplay is the lowest and Tuner the highest,
    /// while TunerTutorial and MixerPanel share 5.
    /// </summary>
    enum SortingOrder
    {
        MainGameplay = 3,
        TunerTutorial = 5,
        MixerPanel = 5,
        Tuner = 7
    }


    [Inject]
    void Initialize(
        MidiDeviceManager _midiDeviceManager,
        MidiAvailability _instrumentRepository,
        FeedbackDetector _feedbackDetector
        )
    {
        // WithLatestFrom pairs each added-device signal with the latest InstrumentSupportsMidi
        // value, and WhereTrue lets it through only when that value is true; nothing passes before
        // InstrumentSupportsMidi has emitted once.
        _midiDeviceManager.
            DevicesAdded.
            WithLatestFrom(_instrumentRepository.InstrumentSupportsMidi, (devices, supports) => supports).
            WhereTrue().
            Subscribe(added => HandleMidiDeviceAdded()).
            AddTo(this);
        _midiDeviceManager.
            DevicesRemoved.
            WithLatestFrom(_instrumentRepository.InstrumentSupportsMidi, (devices, supports) => supports).
            WhereTrue().
            Subscribe(added => HandleMidiDeviceRemoved()).
            AddTo(this);

        _feedbackDetector.FeedbackDetected.Subscribe(_ =>
        {
            OnFeedbackDetected();
        }).AddTo(this);
    }

    void Awake()
    {
        // These are static events, so the matching removals in OnDestroy keep them from calling
        // into a destroyed instance; the Rx subscriptions below end through AddTo instead.
        TuningTutorialMenuPage.OnTuningTutorialSkipPressed += HandleTuningTutorialSkip;
        TuningTutorialMenuPage.OnTuningTutorialClosed += HandleTuningTutorialClosed;
        TuningTutorial.OnTuning += HandleOnEnterTuningTutorial;

        MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
        MainGameplayController.OnSongEnded += HandleOnSongEnded;
        MainGameplayController.OnEnterTuner += HandleOnEnterTuner;
        MainGameplayController.OnExitTuner += HandleOnExitTuner;
        MainGameplayController.OnSongStopped += HandleOnSongStopped;

        MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;

        AudioDevicePolling.InputConnected.Subscribe(HandleOnDeviceConnected).AddTo(this);
        AudioDevicePolling.InputDisconnected.Subscribe(HandleOnDeviceDisconnected).AddTo(this);

        var midiInputFeeder = MidiInputFeeder.Instance;

        // With no feeder instance, MIDI event signals are simply never wired.
        if (midiInputFeeder != null)
        {
            midiInputFeeder.MidiEvent.Subscribe(HandleMidiEvent).AddTo(this);
        }

        // Handlers below dereference this field without checks, so they rely on this lookup having
        // run first.
        gameplayStatusNotifierUI = GameplayStatusNotifier.GetComponent<GameplayStatusNotifierUI>();

        activateNotifications = false;
    }

    void OnDestroy()
    {
        TuningTutorialMenuPage.OnTuningTutorialSkipPressed -= HandleTuningTutorialSkip;
        TuningTutorialMenuPage.OnTuningTutorialClosed -= HandleTuningTutorialClosed;
        TuningTutorial.OnTuning -= HandleOnEnterTuningTutorial;

        MainGameplayController.OnSongRestarted -= HandleOnSongRestarted;
        MainGameplayController.OnSongEnded -= HandleOnSongEnded;
        MainGameplayController.OnEnterTuner -= HandleOnEnterTuner;
        MainGameplayController.OnExitTuner -= HandleOnExitTuner;
        MainGameplayController.OnSongStopped -= HandleOnSongStopped;

        MainGameplayController.OnPracticeModeEnabled -= HandleOnPracticeModeEnabled;
    }

    /// <summary>
    /// Enabling shows the panel at once and restarts the delay that Update waits on; disabling
    /// closes any popup with true before hiding the panel.
    /// </summary>
    void EnableToastNotifications(bool enable)
    {
        if (enable)
        {
            activateNotifications = true;
            statusChangedTime = Time.realtimeSinceStartup;
        }
        else if (gameplayStatusNotifierUI != null)
        {
            gameplayStatusNotifierUI.ClosePopup(true);
        }

        GameplayStatusNotifier.gameObject.SetActive(enable);
    }

    void Update()
    {
        // Don't show notifications until a certain amount of time has passed since the last notification has changed
        // so they don't all show when the app is just launching.
        if (activateNotifications && Time.realtimeSinceStartup - statusChangedTime > ActivationDelayTime
            && !MainGameplayController.Instance.InImportPreviewMode)
        {
            // Remove the fade by activating this instance
            GameplayStatusNotifier.gameObject.SetActive(true);
            // Example: the tuner is entered at 10.0 s; at 11.05 s the gap 1.05 exceeds 1 and this
            // block runs once, as the flag is cleared next, while at exactly 11.0 s the strict
            // comparison still waits.
            gameplayStatusNotifierUI.SetTuningMode(tuningMode);
            activateNotifications = false;

            // In this case, false notifications may be active. When the notifications get activated, update
            // that information first to be accurate.
            if (inGameplay && !tuningMode)
            {
                gameplayStatusNotifierUI.OnSongRestarted();
            }
        }
    }

    void HandleOnSongEnded()
    {
        EnableToastNotifications(false);
    }

    void HandleOnDeviceConnected(string devicename)
    {
        gameplayStatusNotifierUI.DeviceChange("New device found: " + devicename);
    }

    void HandleOnDeviceDisconnected(string devicename)
    {
        gameplayStatusNotifierUI.DeviceChange("Device disconnected: " + devicename);
    }

    void HandleMidiEvent(NativeMidiEvent message)
    {
        gameplayStatusNotifierUI.SetMidiEventReceived();
    }

    void HandleMidiDeviceAdded()
    {
        gameplayStatusNotifierUI.DeviceChange("New MIDI device recognized and used.");
    }

    void HandleMidiDeviceRemoved()
    {
        gameplayStatusNotifierUI.DeviceChange("MIDI device has been disconnected.");
    }

    void OnFeedbackDetected()
    {
        // Feedback messages reuse the tutorial ordering value.
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.TunerTutorial;
        gameplayStatusNotifierUI.DisplayFeedbackMessage();
    }

    void HandleOnEnterTuningTutorial(bool onEnter)
    {
        if (onEnter)
        {
            // The tuner handler sets Tuner ordering and tuningMode first, and the next line lowers
            // the ordering to the tutorial value.
            HandleOnEnterTuner();
            gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.TunerTutorial;
        }
        else
        {
            HandleOnExitTuner();
        }
    }

    void HandleOnEnterTuner()
    {
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.Tuner;
        EnableToastNotifications(true);

        tuningMode = true;
    }

    void HandleOnExitTuner()
    {
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.MainGameplay;

        tuningMode = false;

        // Pushed to the UI directly here, since Update only pushes tuning mode while activation is
        // pending.
        gameplayStatusNotifierUI.SetTuningMode(tuningMode);

        // Do not disable notifications if currently in gameplay / in tutorial,
        // notifications will be disabled later when user exits the gameplay.
        if (!inGameplay)
        {
            EnableToastNotifications(false);
        }
    }

    void HandleOnSongRestarted()
    {
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.MainGameplay;
        inGameplay = true;
        // Only arms the delayed activation; the panel's active state is left unchanged until
        // Update fires.
        activateNotifications = true;
        statusChangedTime = Time.realtimeSinceStartup;

    }


    void HandleOnSongStopped()
    {
        // Clearing the flag stops a pending activation from reopening the panel after it is hidden
        // below.
        inGameplay = false;
        activateNotifications = false;
        statusChangedTime = Time.realtimeSinceStartup;

        EnableToastNotifications(false);
        GameplayStatusNotifier.gameObject.SetActive(false);
    }

    void HandleTuningTutorialSkip()
    {
        // Skip and close of the tutorial both close the popup with false, unlike disabling
        // notifications, which passes true.
        gameplayStatusNotifierUI.ClosePopup(false);
    }

    void HandleTuningTutorialClosed()
    {
        gameplayStatusNotifierUI.ClosePopup(false);
    }

    void HandleOnPracticeModeEnabled(bool enabled)
    {
        gameplayStatusNotifierUI.SetPracticeMode(enabled);
        gameplayStatusNotifierUI.ClosePopup(false);
    }

    /// <summary>
    /// Static, so it is shared by every instance and holds whatever the most recent Awake found.
    /// </summary>
    static GameplayStatusNotifierUI gameplayStatusNotifierUI;
    public static GameplayStatusNotifierUI NotifierUI
    {
        get { return gameplayStatusNotifierUI; }
    }

    public GameObject GameplayStatusNotifier;

    float statusChangedTime = 0;
    bool inGameplay = false;
    bool tuningMode = false;
    bool activateNotifications = false;
    /// <summary>
    /// Seconds, compared against Time.realtimeSinceStartup, so the wait ignores time scale.
    /// </summary>
    const float ActivationDelayTime = 1;
}
