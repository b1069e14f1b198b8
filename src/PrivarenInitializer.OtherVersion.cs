/*
 * Boots the app as a singleton MonoBehaviour. Awake checks native dependencies, starts the audio
 * engine and MIDI, registers the singleton and creates the first helper components, recording
 * whether audio came up. Start then runs as a coroutine: it reports dependency or audio failures,
 * waits for notifications and other subsystems, and creates the remaining managers over several
 * frames before setting Initialized. Update pumps latency, MIDI and thread-sync work each frame,
 * and OnDestroy tears those subsystems down. Quitting is deferred by one frame through a
 * coroutine, and a static handler reconfigures the player synthesizer whenever the instrument
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using Analysis;
using Evaluation;
using MusicRepresentations;
using UnityEngine;

public class PrivarenInitializer : SingletonBehaviour<PrivarenInitializer>
{
    public string AppleId;
    public string ProductId;

    /// <summary>
    /// Start copies these two values into the exercise song and then replaces both fields with
    /// Random.value, which lies between 0 and 1.
    /// </summary>
    public float v1;
    public float v2;

    private bool abortStarting;
    private DependencyChecker.DependencyCheckResult dependencyResults;
    /// <summary>
    /// Stays false unless the dependency check passes, AudioEngine.Initialize does not throw, and
    /// the engine exists with its output running; Start shows an error popup when it is false.
    /// </summary>
    private bool audioStartupSucceeded;
    private MonniHandler monniHandler;

    /// <summary>
    /// shuttingDown keeps a repeated quit request from starting a second ShutDown coroutine, and
    /// shutDownComplete lets the next quit request through.
    /// </summary>
    private bool shuttingDown;
    private bool shutDownComplete;

    /// <summary>
    /// Runs once per type rather than per instance, so these handlers stay attached across
    /// instances; each latency metrics update is queued as a LatencyMetrics session event.
    /// </summary>
    static PrivarenInitializer()
    {
        ProfileManager.InstrumentSwitched += SetupSynth;

        LatencyManager.NewLatencyMetricsAvailable += latencyMetrics => SessionMetrics.QueueEvent("LatencyMetrics", new DictionaryData(latencyMetrics));
    }

    public bool Initialized { get; private set; }

    private void Awake()
    {
        UniRx.MainThreadDispatcher.Initialize();

        StartupChecks.Run();

        PlatformAudioManager manager = null;

        Application.targetFrameRate = 60;
        // Default to no screensaver
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        AndroidAudioManager manager2 = gameObject.AddComponent<AndroidAudioManager>();
        manager = manager2;

        Nanigans.Init(0);
        Nanigans.AppLaunch("");

        NativeWrapper.Init();

        // SetupEnvironment and Start both read this result, so it must be assigned before
        // SetupEnvironment is called further down in Awake.
        this.dependencyResults = DependencyChecker.CheckDependencies();

        if (this.dependencyResults.IsOk)
        {
            NativeLogging.Enable();

            try
            {
                AudioEngine.Initialize(PrivarenSettings.AudioEngineSettings);
                gameObject.AddComponent<BackgroundTrackSynthesizer>();
                gameObject.AddComponent<MidiInputFeeder>();

                MidiDeviceManager.Init();
                LatencyManager.Init(manager, TimeExtensions.SecondsToTimeSpan(2f)); // Wrapper latency in seconds

                var engine = AudioEngine.Instance;
                this.audioStartupSucceeded = engine != null && engine.OutputRunning;

            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogError("Audio initialization failed: " + exception);
                this.audioStartupSucceeded = false;
            }
        }

        this.Initialized = false;

        // Register AFTER Awake so that Instance does not return this instance!
        base.RegisterSingleton();

        ComponentExtensions.CreateGameObjectWithComponent<CoroutineRunner>(this.transform);
        SetupEnvironment();

        PrivarenSettings.LoadFromPlayerPrefs();

        // Make sure this is initialized before any components load, to have most accurate logged session start time
        ComponentExtensions.CreateGameObjectWithComponent<SessionMetrics>(base.transform);

        // This initializes ProfileManager.CurrentInstrument and
        // ProfileManager.CurrentProfile if possible
        ComponentExtensions.CreateGameObjectWithComponent<ProfileManager>(this.transform);

        // Unsubscribed again in OnDestroy.
        AudioEngine.EngineStarted += OnEngineStarted;
    }

    private void OnEngineStarted()
    {
        // Writes the running engine's settings string into the same property that Awake passes to
        // AudioEngine.Initialize.
        PrivarenSettings.AudioEngineSettings = AudioEngine.Instance.GetSettingsString();
    }

    public void SetupEnvironment()
    {
        UnityEngine.Debug.Log("Setting up the environment");
        this.monniHandler = new MonniHandler(PrivarenSettings.IsUsingProductionApi);

        if (this.dependencyResults.IsOk)
        {
            this.monniHandler.Connect();
        }
    }

    /// <summary>
    /// On the first quit, ShutDown starts and the quit is cancelled. One frame later ShutDown sets
    /// shutDownComplete and calls Quit again. That re-enters this method with shuttingDown already
    /// true, so no new coroutine starts, and the engine is deinitialized.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (!this.shuttingDown)
        {
            base.StartCoroutine(ShutDown());
        }

        if (!this.shutDownComplete)
        {
            Application.CancelQuit();
        }
        else
        {
            AudioEngine.Deinitialize();
        }
    }

    private IEnumerator ShutDown()
    {
        this.shuttingDown = true;

        yield return new WaitForEndOfFrame();

        this.shutDownComplete = true;

        Application.Quit();
    }

    public IEnumerator Start()
    {
        InitialMenuPage.Show();

        SREEPbf.Initialize();
        AnalyticsTracker.Initialize();

        // A failed dependency check ends startup here, before the audio check and before any
        // manager is created.
        if (!DependencyChecker.HandleCheckResult(this.dependencyResults))
        {
            yield break;
        }

        if (this.abortStarting)
        {
            SimpleMenuPage<AbortAppLoadingScreen>.Show();

            yield break;
        }

        if (!audioStartupSucceeded)
        {
            GenericErrorPopup.Show("Privaren was unable to start its audio system. Please check that you have a microphone or instrument input set up, open the app settings, and select a working setup.", null);

            SREEPbf.ReportNonFatal("Unable to start audio system (non-fatal)");

            // Waits one frame at a time until the popup is closed, so startup resumes only after
            // the user dismisses it.
            while (InterpolatedMenuPage<GenericErrorPopup>.Visible)
            {
                yield return null;
            }
        }

        if (PlatformDefines.IOS || PlatformDefines.Android)
        {
            yield return PushNotifications.WaitUntilInitialized();
        }

        RAYDUIA.Initialize();

        // Polls once per frame with no timeout, so startup stalls here until RAYDUIA reports that
        // it is initialized.
        while (!RAYDUIA.Initialized)
        {
            yield return null;
        }

        ComponentExtensions.CreateGameObjectWithComponent<SongDataManager>(transform);

        LanleTor.VfNRIWf.Initialize();
        ExerciseSong song = LanleTor.Instance.GetExerciseSong();
        song.v1 = this.v1;
        song.v2 = this.v2;
        this.v1 = UnityEngine.Random.value;
        this.v2 = UnityEngine.Random.value;

        // Each yield return null in the rest of Start pushes the following component creation to a
        // later frame.
        yield return null;

        ComponentExtensions.CreateGameObjectWithComponent<MainGameplayController>(this.transform);

        ComponentExtensions.CreateGameObjectWithComponent<SillabusManager>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<AssignmentsManager>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<TeacherProfileManager>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<TeachersManager>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<PushNotificationsListener>(this.transform);

        yield return null;

        ComponentExtensions.CreateGameObjectWithComponent<KeyboardInputHandler>(this.transform);

        yield return null;

        ComponentExtensions.CreateGameObjectWithComponent<ScoringHandler>(this.transform);

        SimpleMenuPage<AuthStartUpMenuPage>.Show();

        yield return null;

        ComponentExtensions.CreateGameObjectWithComponent<MessageReceiver>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<ScriptRunner>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<NGUIAnchorUpdater>(this.transform);

        ComponentExtensions.CreateGameObjectWithComponent<PlaytimeManager>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<TunerController>(this.transform);
        ComponentExtensions.CreateGameObjectWithComponent<RateGate>(this.transform);

        RatingRepository.Initialize();
        ZONcTZf.Initialize();
        WdZWUQB.Initialize();
        RYYbPNf.Initialize();
        NotificationsManager.Initialize();
        JNEcEdf.QEAPNFA();
        XGGIQZe.YFDMQHf();

        // Set before LyricsLoader is created and the cache is cleared, so Initialized is already
        // true while those last steps are still pending.
        this.Initialized = true;

        yield return null;

        ComponentExtensions.CreateGameObjectWithComponent<LyricsLoader>(this.transform);

        // A failure while clearing the cache is only logged as a warning and does not affect
        // Initialized.
        try
        {
            HYFeNCe.ClearOldCache();
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning("Failed to clear old cache: " + exception);
        }
    }

    /// <summary>
    /// Latency tasks and MIDI updates run only while an engine instance exists, and feedback
    /// detection runs only when input monitoring is also on. Thread-sync work and deferred object
    /// destruction run every frame regardless.
    /// </summary>
    void Update()
    {
        if (AudioEngine.Instance != null)
        {
            LatencyManager.RunMainThreadTasks();

            MidiDeviceManager.Update();

            if (AudioEngine.Instance.InputMonitoringEnabled)
            {
                // This is well after synthesizer events.
                FeedbackDetection.Update();
            }
        }

        UnityThreadSynced.Update();
        UnityObjectDestroyer.ManualUpdate();
    }

    private void OnDestroy()
    {
        AudioEngine.EngineStarted -= OnEngineStarted;

        SongProgress.XXAdEFA();
        CurrentState.CbaHbbA();
        LanleTor.VfNRIWf.Shutdown();

        monniHandler.Disconnect();

        this.UnregisterSingleton();

        NotificationsManager.Cleanup();
        RYYbPNf.Shutdown();
    }

    /// <summary>
    /// Returns at once when there is no engine. Otherwise the player synthesizer is enabled only
    /// for Keys with MIDI support, with the small piano soundfont, the saved sensitivity and volume
    /// 2.5, and even then only if automatic MIDI is on. For every other combination the synthesizer
    /// is switched off.
    /// </summary>
    private static void SetupSynth(object sender, System.EventArgs e)
    {
        if (AudioEngine.Instance == null)
        {
            return;
        }

        // synthesizer only for piano
        if (ProfileManager.CurrentInstrument == Instrument.Keys)
        {
            if (MidiDeviceManager.SupportsMidi)
            {
                AudioEngine.Instance.SetUserSynthSoundfont(SynthFactory.SFZFilename("PianoSmall"), 70f);

                AudioEngine.Instance.SetPlayerSynthSensitivity(PrivarenSettings.GetMidiSensitivityValue());
                AudioEngine.Instance.SetPlayerSynthEnabled(PrivarenSettings.IsAutomaticMidiEnabled);
                AudioEngine.Instance.SynthesizerVolume = 2.5f;
            }
            else
            {
                // no midi connected to device - disable
                AudioEngine.Instance.SetPlayerSynthEnabled(false);
            }
        }
        else
        {
            // don't use player synthesizer for other instruments than keys
            AudioEngine.Instance.SetPlayerSynthEnabled(false);
        }
    }
}
