/*
 * Relays gameplay, tuner, tuning-tutorial, audio and MIDI device, and feedback events to a
 * notifier UI shared through a static field. Entering the tuner or restarting a song arms a
 * pending activation with a timestamp, and Update enables the notifier once a second of real time
 * has passed and no import preview is running. Handlers also set the UI's sorting order for the
 * context and close popups. Every event subscribed in Awake is removed in OnDestroy.
 */
using UnityEngine;

public class GameplayStatusNotifierController : MonoBehaviour
{
    /// <summary>
    /// Values assigned to the UI's SortingOrder; TunerTutorial and MixerPanel share the value 5.
    /// </summary>
    enum SortingOrder
    {
        MainGameplay = 3,
        TunerTutorial = 5,
        MixerPanel = 5,
        Tuner = 7
    }

    const float ActivationDelayTime = 1f;
    public GameObject GameplayStatusNotifier;

    /// <summary>
    /// Static, so the component found by the most recent Awake is the one every instance and
    /// NotifierUI use.
    /// </summary>
    static GameplayStatusNotifierUI gameplayStatusNotifierUI;
    public static GameplayStatusNotifierUI NotifierUI { get { return gameplayStatusNotifierUI; } }

    float statusChangedTime;
    bool inGameplay;
    bool tuningMode;
    /// <summary>
    /// Set while an activation is pending; Update clears it after acting, so each arming fires
    /// once.
    /// </summary>
    bool activateNotifications = false;

    void Awake()
    {
        TuningTutorialMenuPage.OnTuningTutorialSkipPressed += HandleTuningTutorialSkip;
        TuningTutorialMenuPage.OnTuningTutorialClosed += HandleTuningTutorialClosed;
        TuningTutorial.OnTuning += HandleOnEnterTuningTutorial;
        MainGameplayController.OnSongRestarted += HandleOnSongRestarted;
        MainGameplayController.OnSongEnded += HandleOnSongEnded;
        MainGameplayController.OnEnterTuner += HandleOnEnterTuner;
        MainGameplayController.OnExitTuner += HandleOnExitTuner;
        MainGameplayController.OnSongStopped += HandleOnSongStopped;
        MainGameplayController.OnPracticeModeEnabled += HandleOnPracticeModeEnabled;
        AudioDevicePolling.InputConnected += HandleOnDeviceConnected;
        AudioDevicePolling.InputDisconnected += HandleOnDeviceDisconnected;
        MidiDeviceManager.DevicesAdded += HandleMidiDeviceAdded;
        MidiDeviceManager.DevicesRemoved += HandleMidiDeviceRemoved;
        FeedbackDetection.FeedbackDetected += OnFeedbackDetected;

        // The MIDI event hook is added only if the feeder already exists when Awake runs.
        if (MidiInputFeeder.Instance != null)
        {
            MidiInputFeeder.Instance.NewMidiEvent += HandleMidiEvent;
        }

        gameplayStatusNotifierUI = GameplayStatusNotifier.GetComponent<GameplayStatusNotifierUI>();
        activateNotifications = false;
    }

    private void OnDestroy()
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
        AudioDevicePolling.InputConnected -= HandleOnDeviceConnected;
        AudioDevicePolling.InputDisconnected -= HandleOnDeviceDisconnected;
        MidiDeviceManager.DevicesAdded -= HandleMidiDeviceAdded;
        MidiDeviceManager.DevicesRemoved -= HandleMidiDeviceRemoved;
        FeedbackDetection.FeedbackDetected -= OnFeedbackDetected;

        if (MidiInputFeeder.Instance != null)
        {
            MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiEvent;
        }
    }

    void EnableToastNotifications(bool value)
    {
        // Enabling arms the delayed activation in Update; the object is also activated at once
        // below.
        if (value)
        {
            activateNotifications = true;
            statusChangedTime = Time.realtimeSinceStartup;
        }
        else
        {
            if (gameplayStatusNotifierUI != null)
            {
                gameplayStatusNotifierUI.ClosePopup();
            }

        }
        gameplayStatusNotifierUI.gameObject.SetActive(value);
    }

    void Update()
    {
        // realtimeSinceStartup ignores time scale. For example, armed at 10.0 s, the first frame
        // after 11.0 s activates; during import preview the flag stays set, and it fires once
        // preview ends.
        if (activateNotifications && Time.realtimeSinceStartup - statusChangedTime > ActivationDelayTime && !MainGameplayController.Instance.InImportPreviewMode)
        {
            gameplayStatusNotifierUI.gameObject.SetActive(true);
            gameplayStatusNotifierUI.SetTuningMode(tuningMode);
            activateNotifications = false;

            // Song-restart handling in the UI runs only for a song in progress outside the tuner.
            if (inGameplay && !tuningMode)
            {
                gameplayStatusNotifierUI.OnSongRestarted();
            }
        }
    }

    void HandleOnSongEnded()
    {
        // Unlike a stop, an end leaves inGameplay unchanged.
        EnableToastNotifications(false);
    }

    void HandleOnDeviceConnected(string device)
    {
        // The device name from the event is appended to the message.
        gameplayStatusNotifierUI.DeviceChange("New device found: " + device);
    }

    void HandleOnDeviceDisconnected(string device)
    {
        gameplayStatusNotifierUI.DeviceChange("Device disconnected: " + device);
    }

    void HandleMidiEvent(NativeMidiEvent evt)
    {
        gameplayStatusNotifierUI.SetMidiEventReceived();
    }

    void HandleMidiDeviceAdded(System.Collections.Generic.List<string> names)
    {
        if (ProfileManager.CurrentInstrument == Instrument.Keys)
        {
            // An empty device list is handled as a disconnect.
            if (names.Count == 0)
            {
                HandleMidiDeviceRemoved(names);
            }
            else
            {
                gameplayStatusNotifierUI.DeviceChange("New MIDI device recognized and used.");
            }
        }
    }

    void HandleMidiDeviceRemoved(System.Collections.Generic.List<string> names)
    {
        if (ProfileManager.CurrentInstrument == Instrument.Keys)
        {
            gameplayStatusNotifierUI.DeviceChange("MIDI device has been disconnected.");
        }
    }

    void OnFeedbackDetected()
    {
        // Feedback messages use the tutorial value, 5.
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.TunerTutorial;
        gameplayStatusNotifierUI.DisplayFeedbackMessage();
    }

    void HandleOnEnterTuningTutorial(bool enter)
    {
        if (enter)
        {
            // The tuner handler sets order 7 first; the line after it lowers it to 5, so this
            // order matters.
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
        gameplayStatusNotifierUI.SetTuningMode(tuningMode);
        // Leaving the tuner during a song keeps the notifier; outside a song it is turned off.
        if (!inGameplay)
        {
            EnableToastNotifications(false);
        }
    }

    void HandleOnSongRestarted()
    {
        gameplayStatusNotifierUI.SortingOrder = (int)SortingOrder.MainGameplay;
        inGameplay = true;
        // Arms activation directly instead of through EnableToastNotifications, so the notifier is
        // not shown until Update's delay passes.
        activateNotifications = true;
        statusChangedTime = Time.realtimeSinceStartup;
    }

    void HandleOnSongStopped()
    {
        inGameplay = false;
        // Clearing the pending flag stops Update from re-enabling the notifier after the song
        // stops.
        activateNotifications = false;
        statusChangedTime = Time.realtimeSinceStartup;
        EnableToastNotifications(false);
        gameplayStatusNotifierUI.gameObject.SetActive(false);
    }

    void HandleTuningTutorialSkip()
    {
        gameplayStatusNotifierUI.ClosePopup();
    }

    void HandleTuningTutorialClosed()
    {
        gameplayStatusNotifierUI.ClosePopup();
    }

    void HandleOnPracticeModeEnabled(bool enabled)
    {
        // The UI gets the practice flag before any open popup is closed.
        gameplayStatusNotifierUI.SetPracticeMode(enabled);
        gameplayStatusNotifierUI.ClosePopup();
    }
}
