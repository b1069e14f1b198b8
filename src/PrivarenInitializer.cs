using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;


#pragma warning disable 0168

// only direct and shared users

using Evaluation;

/// <summary>
/// This script contains the main startup logic.
///
/// It runs the startup sequence, creates the startup display in between, controls it, and initializes all singleton.
/// Behaviours.
/// </summary>
public class PrivarenInitializer : SingletonBehaviour<PrivarenInitializer>
{
    public bool Initialized { get; private set; }

    private DiContainer diContainer;
    public string AppleId;
    public string ProductId;

    public float v1 = 0.0f;
    public float v2 = 0.0f;

    private bool abortStarting = false;

    //true or false
    //null = still waiting for results
    private bool? audioStartupSucceeded = null;

    private DependencyChecker.DependencyCheckResult dependencyResults;

    private MonniHandler monniHandler;

    /// <summary>
    /// This runs once per type load, so latency metrics are forwarded to SessionMetrics through a
    /// single subscription however many instances exist.
    /// </summary>
    static PrivarenInitializer()
    {
        LatencyManager.NewLatencyMetricsAvailable += l => SessionMetrics.QueueEvent("LatencyMetrics", new EventParameters(l));
    }

    private void Awake()
    {
        // UniRx.MainThreadDispatcher C# object on Unity MainThread,
        // does not have anywhere else convenient to initialize even with CoroutineRunner.
        UniRx.MainThreadDispatcher.Initialize();

        StartupChecks.Run();

        //This would prevent device to sleep on gameplay
        Screen.sleepTimeout = -1;

        PlatformAudioManager androidAudioManager = null;
        Application.targetFrameRate = 60;
        // The component is added on every platform and is handed to LatencyManager once audio
        // starts.
        var unityManager = gameObject.AddComponent<AndroidAudioManager>();
        androidAudioManager = unityManager;

        NativeWrapper.Init();
        dependencyResults = DependencyChecker.CheckDependencies();

        // When the dependency check fails, audio is never initialized and audioStartupSucceeded
        // stays null.
        if (dependencyResults.IsOk)
        {
            try
            {
                bool requireCalibrationAudioDeviceTest = PlatformDefines.IOS && MicrophonePermission.Permission != MicrophonePermission.PermissionState.Granted;
                AudioEngine.EnsureInstance().Initialize(LocalSettings.AudioEngineSettings, requireCalibrationAudioDeviceTest)
                    .Subscribe(_ =>
                        {
                            // AudioEngine initialized successfully, AudioEngine.Instance is non-null.
                            audioStartupSucceeded = true;
                            // Latency measurement starts only after a successful engine start,
                            // with a 2-second span.
                            LatencyManager.Init(androidAudioManager, 2f.SecondsToTimeSpan());
                        }, exn => {
                            // [PLAY-1838] Audio engine might fail to initialize, we need to handle it.
                            audioStartupSucceeded = false;
                        });
                new MidiInputFeeder();
                AudioEngine aeInstance = AudioEngine.Instance;
            }
            catch (Exception exn)
            {
                // A synchronous throw also counts as failure, so Start does not wait on the flag
                // forever.
                Debug.LogError($"Audio initialization failed: {exn}");
                audioStartupSucceeded = false;
            }
        }

        Initialized = false;
        RegisterSingleton();

        //DSP starts to initialize LanleTor - singleton creation requires coroutinerunner to exist already
        ComponentExtensions.CreateGameObjectWithComponent<CoroutineRunner>(transform);

        // This must follow CheckDependencies, because the connection is only opened when the
        // results are ok.
        SetupEnvironment();

        LocalSettings.Initialize();
        PrivarenSettings.LoadFromPlayerPrefs();
        // Each time the engine reports running, its current settings string is stored, so a
        // watchdog restart reuses the last configuration that ran.
        AudioEngine.Instance.Running.WhereTrue().SelectMany(_ => AudioEngine.Instance.GetSettingsString()).Subscribe(s => {
            LocalSettings.AudioEngineSettings = s;
        }).AddTo(this);
        // [PLAY-1838] Restart audio engine if watchdog stopped it.
        AsyncSubject<Unit> lastRestartSubject = null;
        Observable.Merge(
            AudioEngine.Instance.InputState,
            AudioEngine.Instance.OutputState
        ).Where(
            state => !state.Running && state.ChangeReason == AudioDeviceRunState.StateChangeReason.Watchdog
        ).Subscribe(_ =>
            {
                // Input and output can both report a watchdog stop. While an earlier restart is
                // still pending, further stops are ignored. The subject is null on the first stop,
                // so that stop always restarts.
                if (lastRestartSubject?.IsCompleted == false) return;

                Debug.Log($"Restarting audio engine, because it was stopped by watchdog");
                lastRestartSubject = new AsyncSubject<Unit>();
                AudioEngine.Instance.StartFromSettingsString(LocalSettings.AudioEngineSettings).Subscribe(lastRestartSubject);
            }
        ).AddTo(this);

        NativeAnalytics.Events.Subscribe(eventBody =>
            {
                // The id is taken out of the body so it is tracked as the event name and not sent
                // again as a parameter.
                string eventId = eventBody["native_event_id"].ToString();
                eventBody.Remove("native_event_id");
                AnalyticsTracker.TrackEvent(eventId, eventBody, isPartOfSession: true, eventRestricted: false);
            }).AddTo(this);
    }

    /// <summary>
    /// Zenject calls this method. The container is kept because Start creates more injected objects
    /// with it later.
    /// </summary>
    [Inject]
    public void Initialize(
        DiContainer container
    )
    {
        diContainer = container;
        
        // Both managers are parented under this object, so they are destroyed with it.
        diContainer.InstantiateComponentOnNewGameObject<ProfileManager>("ProfileManager").gameObject.
        transform.parent = this.transform;
        // Objects made later with the container (MixerController) take the profile manager from it.
        diContainer.BindInstance(SingletonBehaviour<ProfileManager>.Instance);
        
        diContainer.InstantiateComponentOnNewGameObject<SessionMetrics>("SessionMetrics").gameObject.
        transform.parent = this.transform;
    }
 
    /// <summary>
    /// The yields spread startup across frames. The creation order below follows the dependencies
    /// noted inline.
    /// </summary>
    public IEnumerator Start()
    {
        InitialMenuPage.Show();
        yield return null;

        DspStarter.Start();

        ErrorReporter.Initialize();
    
        AnalyticsTracker.Initialize();

        if (PlatformDefines.Mobile)
            PushNotifications.Initialize();

        // Nothing below runs unless HandleResults accepts the dependency check.
        if (DependencyChecker.HandleCheckResult(dependencyResults))
        {
            if (abortStarting)
            {
                AbortAppLoadingScreen.Show();
            }
            else
            {
                // Wait until audio system has been started.
                while (audioStartupSucceeded == null)
                    yield return null;

                if (audioStartupSucceeded.Value == false)
                {
                    GenericErrorPopup.Show("Privaren was unable to start its audio system. Please check that you have a microphone or instrument input set up, open the app settings, and select a working setup.");
                    ErrorReporter.ReportNonFatal("Unable to start audio system (non-fatal)");
                    // Doesn't stop the app from continuing

                    // Wait until the user has acknowledged the alert
                    while (GenericErrorPopup.Visible.Value)
                        yield return null;
                }
                
                // Wait for Push Notifications to make sure it is initialized
                if (PlatformDefines.Mobile)
                    yield return PushNotifications.WaitUntilInitialized();
                
                // here we ensure that DSP has started,
                // which is useful in some edge cases where colors are set inside song data
                // before DSP is initialized, and that would lead to false reports
                // and could cause other unexpected behaviour that could be annoying.
                // A more robust solution would be not to depend on DSP to be started to set colors,
                // but the current solution works and is "good enough" for now.
                yield return new WaitUntil(() => DspStarter.Started);

                // NOTE: SongDataManager MUST BE CREATED BEFORE LanleTor, IT IS USED IN DSP.Awake() initialization
                ComponentExtensions.CreateGameObjectWithComponent<SongDataManager>(transform);

                LanleTor.Instance.Initialize(diContainer);

                ExerciseSong testSong = LanleTor.Instance.CreateTestSong();

                // The test song takes the current v1 and v2. Both are then replaced by random
                // values between 0 and 1.
                testSong.v1 = v1;
                testSong.v2 = v2;

                v1 = UnityEngine.Random.value;
                v2 = UnityEngine.Random.value;
                yield return null;

                // NOTE: MainGameplayController MUST BE CREATED BEFORE LyricsLoader, BECAUSE LyricsLoader USES MainGameplayController.Load()
                // NOTE: MainGameplayController MUST BE CREATED BEFORE TunerController, because TunerController uses some "UseHeadphonesDialogController"
                //       which uses the "Music.LayerChangedEvent" and "Music.MusicLoaded" events and those can only be subscribed to when the MainGameplayController exists
                diContainer.InstantiateComponentOnNewGameObject<MainGameplayController>("MainGameplayController").gameObject.
                transform.parent = this.transform;
                diContainer.InstantiateComponentOnNewGameObject<TunerController>("TunerController").gameObject.
                transform.parent = this.transform;

                ComponentExtensions.CreateGameObjectWithComponent<SyllabusManager>(transform);
                // The teacher side of the profile (the settings page's teacher rows listen to it).
                ComponentExtensions.CreateGameObjectWithComponent<TeacherProfileManager>(transform);
                // The classroom links' paths take it from the container (ClassroomPath's constructor).
                diContainer.BindInstance(SingletonBehaviour<TeacherProfileManager>.Instance);
                yield return null;

                ComponentExtensions.CreateGameObjectWithComponent<KeyboardInputHandler>(transform);
                yield return null;

                ComponentExtensions.CreateGameObjectWithComponent<ScoringHandler>(transform);

                AuthStartUpMenuPage.Show();
                yield return null;

                ComponentExtensions.CreateGameObjectWithComponent<ScriptRunner>(transform);

                ComponentExtensions.CreateGameObjectWithComponent<NGUIAnchorUpdater>(transform);

                // NOTE: MixerController MUST BE CREATED AFTER LanleTor AND SongDataManager, BECAUSE MixerController USES BOTH
                diContainer.InstantiateComponentOnNewGameObject<MixerController>("MixerController").gameObject.
                transform.parent = this.transform;

                ComponentExtensions.CreateGameObjectWithComponent<RateGate>(transform);

                ScoreSender.Initialize();
                ProgressSync.Initialize();
                NotificationCenter.Initialize();
                ChallengeManager.Initialize();
                SessionTimer.Initialize();
                RatingRepository.Initialize();

                // This is set one frame before LyricsLoader is created, so Initialized being true
                // does not mean LyricsLoader exists yet.
                Initialized = true;
                yield return null;

                ComponentExtensions.CreateGameObjectWithComponent<LyricsLoader>(transform);
            }
        }
    }

    /// <summary>
    /// Unity passes false when the app returns to the foreground.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            OnApplicationResume();
        }
    }

    private void OnApplicationResume()
    {
        // Sleep prevention is reapplied one second after resuming.
        this.SafelyStartDelayedCoroutine(1.0f, () => { Screen.sleepTimeout = -1; });
    }

    // Using the old fashioned Unity Update method here to keep it in the Unity MainThread
    //Processes the Unity Main thread action queue.
    private void Update()
    {
        UnityThreadSynced.Update();
        UnityObjectDestroyer.ManualUpdate();
        // The MIDI feeder made in Awake is no container's tickable: its events are handed on here, each frame.
        if (MidiInputFeeder.Instance != null)
        {
            MidiInputFeeder.Instance.Tick();
        }
    }

    bool applicationIsShuttingDown = false;
    /// <summary>
    /// Unity calls this before OnDestroy when quitting, so the flag tells OnDestroy whether the
    /// process is ending.
    /// </summary>
    private void OnApplicationQuit()
    {
        Debug.Log("YS initializer: OnApplicationQuit() received.");
        applicationIsShuttingDown = true;
    }

    private void OnDestroy()
    {
        // Networking, sockets, DSP and the connection shut down on every destroy, before the
        // singleton is released.
        NetworkRequests.Shutdown();
        WebSocketClient.Shutdown();
        LanleTor.Instance.Shutdown();
        monniHandler.Disconnect();
        UnregisterSingleton();
        // The MIDI feeder made in Awake goes with this object; a reloaded scene's initializer makes its own.
        MidiInputFeeder.Instance?.Dispose();

        SessionTimer.Shutdown();
        DownloadQueue.Shutdown();
        UserDataCache.Reset();

        // Audio subsystems are torn down only on quit. Any other destruction leaves the engine and
        // plugins running.
        if (applicationIsShuttingDown)
        {
            SimpleAudio.StopAll(true);
            AudioEngine.Instance?.Dispose();
            AudioPlugins.Shutdown();
            AudioEffectsManager.Uninitialize();
            ControllerSetup.Shutdown();
        }
    }

    public void SetupEnvironment()
    {
        Debug.Log("Setting up the environment");
        // Setup connections
        monniHandler = new MonniHandler(ApiAddresses.IsUsingProductionApi);
        // The handler is created even when dependencies fail, so OnDestroy can always call
        // Disconnect on it. Only the connection is skipped.
        if (dependencyResults.IsOk)
            monniHandler.Connect();
    }
}
