/*
 * Runs one gameplay session for a loaded song, from entry to exit. EnterMainGameplay loads the
 * song into the evaluator, audio track and synthesizers, and shows the additive scenes. It then
 * starts a coroutine that deals with tuning and finally calls EnableGameplayMode, which begins
 * playback. While a session runs, Update checks the playback position every frame and, once it
 * passes the range end, restarts, stops, loads the next onboarding song or opens the song end
 * screen. The flags needsRestart, InPracticeMode, InTuner and InMainGamePlay decide what Play,
 * Pause, Restart and the toggles do. ExitMainGameplay releases what entry acquired, and static
 * events and streams report each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;

/// <summary>
/// The singleton is registered in Awake and unregistered in OnDestroy, and Awake also wires this
/// object to the exercise audio track, the audio device manager and notation changes.
/// </summary>
public class MainGameplayController : SingletonBehaviour<MainGameplayController>
{
    /// <summary>
    /// Requested from the microphone feeder in StartMainGameplay only when no handle is held, and
    /// disposed first thing in ExitMainGameplay.
    /// </summary>
    private IDisposable recordingHandle;

    /// <summary>
    /// Created as a component in Awake. SetSongData loads exercise data into it, StartMainGameplay
    /// sets its MIDI transposition, and Update feeds it the playback position on every playing
    /// frame.
    /// </summary>
    public BackgroundTrackSynthesizer TrackSynthesizers { get; private set; }
    public Song LoadedSongData { get; private set; }
    public ExerciseScoreData LoadedExerciseData { get; private set; }
    /// <summary>
    /// Time section indices handed to the evaluator. When LoadExerciseToEvaluator gets null part
    /// ids, this becomes all of the exercise's sections.
    /// </summary>
    public int[] LoadedPartIds { get; private set; }
    /// <summary>True while every part (time section) of the loaded exercise is loaded.</summary>
    public bool PlayingFullSong => LoadedExerciseData != null && LoadedPartIds != null && LoadedPartIds.Length == LoadedExerciseData.AllTimeSectionIndices.Length;
    /// <summary>
    /// Replaced in EnterMainGameplay after the previous array has been disposed, and disposed again
    /// in ExitMainGameplay. HandleVideoKeyingSceneChange swaps single entries in place.
    /// </summary>
    private AsyncScene[] scenes;

    private ReferenceCounted<BackingTrackSong> loadedBackingTrackBackingField;

    public ReferenceCounted<BackingTrackSong> LoadedBackingTrack {
        get { return loadedBackingTrackBackingField; }
        // Assignment goes through ReferenceCounted.Assign rather than a plain field write.
        // ExitMainGameplay disposes the backing field directly for YouTube sources.
        private set { ReferenceCounted.Assign(ref loadedBackingTrackBackingField, value); }
    }

    /// <summary>
    /// Static, so the choice of background scene survives between sessions and can be read by the
    /// static ScenesForCurrentInstrument. Only the development V key handler flips it.
    /// </summary>
    private static bool loadVideoKeyingBgScene = false;

    private PlatformAudioManager audioManager;

    public bool InMainGamePlay { get; private set; }
    public bool StartInPracticeMode { get; private set; }

    /// <summary>
    /// A guitar-like instrument with the flag off gets BackgroundScene plus Gameplay3DElements, and
    /// any other instrument gets only the background scene. Each scene is wrapped as an additive
    /// AsyncScene and only loads when Show is subscribed.
    /// </summary>
    public static AsyncScene[] ScenesForCurrentInstrument()
    {
        var backgroundSceneName = loadVideoKeyingBgScene ? "VideoKeyingBackgroundScene" : "BackgroundScene";
        var relevantSceneNames = NotationManager.GuitarLikeInstrument ? new[] { backgroundSceneName, "Gameplay3DElements" } : new[] { backgroundSceneName };
        return relevantSceneNames.Select(sceneName => new AsyncScene(sceneName, LoadSceneMode.Additive)).ToArray();
    }

    #region SongMenu

    /// <summary>
    /// Defer means none of this runs until the result is subscribed, and it runs again for each
    /// subscription. The steps go in this order: leave any running session, swap the scenes, load
    /// the song data, set up the YouTube overlay, show every scene, then start gameplay and emit
    /// after FrameDelayForMainSceneLoading further frames.
    /// </summary>
    public IObservable<Unit> EnterMainGameplay(EvaluationInput settings)
    {
        return Observable.Defer(() =>
        {
            if (InMainGamePlay)
            {
                // Leaving first releases the previous session's evaluator listeners, MIDI handler,
                // scenes and menus before new song data replaces them.
                ExitMainGameplay();
            }

            // ExitMainGameplay also disposes the scenes, but it only runs above while in gameplay,
            // so this covers a previous session that never reached gameplay mode.
            Disposable.SafeDisposeAll(ref scenes);
            scenes = settings.Scenes;

            // This must come before the YouTube check below, because SetSongData is what assigns
            // LoadedBackingTrack.
            SetSongData(settings.LoadedSongData, settings.TimeSectionIds);
            // Re-arms the onboarding guard, so that Update can again request the next onboarding
            // song once.
            loadingNextSong = false;

            timingTexts = settings.ShowTimingTexts;
            InImportPreviewMode = settings.ImportPreviewMode;
            // Import preview always starts in practice mode, whatever StartInPracticeMode says in
            // the settings.
            StartInPracticeMode = settings.ImportPreviewMode || settings.StartInPracticeMode;

            // Any earlier overlay is disposed, so at most one positioner exists. A new one is
            // created only when the backing track's target is a YouTube source.
            Disposable.SafeDispose(ref ytGuiPositioner);
            var youTubeSource = LoadedBackingTrack == null ? null : LoadedBackingTrack.Target as YouTubeMediaPlaybackSource;
            if (youTubeSource != null)
            {
                ytGuiPositioner = youTubeSource.PlaybackSource.GetGUIPositioner();
                ytGuiPositioner.Position(youTubeGuiSize, new Vector2(0, youTubeGuiYPosition));
                ytGuiPositioner.Show(true);
            }

            // Select is lazy. The ToArray on the next line is what calls Show on every scene, and
            // WhenAll waits for all of them.
            var scenesToShow = this.scenes.Select(scene => scene.Show(null));
            var allScenesShown = Observable.WhenAll(scenesToShow.ToArray());
            return allScenesShown.Do(_ =>
            {
                // StartMainGameplay waits its own FrameDelayForMainSceneLoading frames. That wait
                // is separate from the DelayFrame applied to this stream's emission.
                SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(StartMainGameplay());
                if (!OnboardingManager.InOnboardingMode && !MiniGameMain.GameplayGame)
                {
                    // Transport controls are hooked only outside onboarding and mini games.
                    // ExitMainGameplay removes the handler.
                    MidiInputFeeder.Instance.NewMidiEvent += HandleMidiTransportControls;
                }
            }).DelayFrame(FrameDelayForMainSceneLoading);
        });
    }
    #endregion

    #region ReferenceHandling
    public GuitarProNotes LoadedGuitarProNotes { get; private set; }
    public List<List<MusicScore.Note>> LoadedMusicXmlNotes { get; private set; }
    public List<ExerciseAnnotation> LoadedExerciseAnnotations { get; private set; }
    public MusicScoreTimeGrid TimeGrid { get; private set; }
    /// <summary>
    /// Null means all staves are evaluated. SetSongData resets it to null, and only
    /// UseOnlySelectedStaff changes it during a song.
    /// </summary>
    public int? LoadedStaffIndex { get; private set; }
    public bool InPracticeMode { get; private set; }
    public bool InImportPreviewMode { get; private set; }

    public bool IsTimingTextsEnabled()
    {
        return timingTexts;
    }

    public bool InSkillTest { get; private set; }
    public bool InTuner { get; private set; }

    public PlaybackState PlaybackState { get; private set; }

    public delegate void EventHandler();
    public delegate void EventHandler<T>(T value);

    public static event EventHandler<PlaybackState> OnPlayStatusChanged;

    public static event EventHandler OnSongRestarted;
    public static event EventHandler OnSongEnded;
    public static event EventHandler OnEnterTuner;
    public static event EventHandler OnExitTuner;

    public static event EventHandler OnSongStopped;
    public static event EventHandler OnBeginningOfPart_MiniGame;
    public static event EventHandler OnEndOfPart_MiniGame;
    public static event EventHandler OnTunerClose_MiniGame;
    public static event EventHandler OnTunerOpen_MiniGame;

    public static event EventHandler<bool> OnPracticeModeEnabled;
    public static event EventHandler<bool> OnPracticeModeControlsAreOffset;

    public static event EventHandler OnExitMainGameplay;

    /// <summary>OnPracticeModeEnabled as a stream of the new state.</summary>
    public static UniRx.IObservable<bool> LegacyPracticeModeEnabled
    {
        get
        {
            return UniRx.Observable.Create<bool>(observer =>
            {
                EventHandler<bool> handler = enabled => observer.OnNext(enabled);
                OnPracticeModeEnabled += handler;
                return UniRx.Disposable.Create(() => OnPracticeModeEnabled -= handler);
            });
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance. EnableGameplayMode pushes into it right after
    /// InMainGamePlay becomes true.
    /// </summary>
    private static readonly UniRx.Subject<UniRx.Unit> mainGameplayEntered = new UniRx.Subject<UniRx.Unit>();

    /// <summary>One Unit each time main gameplay is entered (its scene loaded and gameplay mode on).</summary>
    public static UniRx.IObservable<UniRx.Unit> MainGameplayEntered { get { return mainGameplayEntered; } }

    /// <summary>Set, it may take over what happens when playback passes the end of the playback range.</summary>
    public IPlaybackRangeEndHandler PlaybackRangeEndHandler { get; set; }

    /// <summary>The adaptive gameplay mode of the song being played, when there is one.</summary>
    public AdaptiveMode AdaptiveMode { get; set; }

    /// <summary>OnExitMainGameplay as a stream: one Unit each time main gameplay is left.</summary>
    public static UniRx.IObservable<UniRx.Unit> MainGameplayExited
    {
        get
        {
            return UniRx.Observable.Create<UniRx.Unit>(observer =>
            {
                EventHandler handler = () => observer.OnNext(UniRx.Unit.Default);
                OnExitMainGameplay += handler;
                return UniRx.Disposable.Create(() => OnExitMainGameplay -= handler);
            });
        }
    }

    /// <summary>
    /// Only forwards the flag to listeners. No state here changes.
    /// </summary>
    public void PracticeModeControlsAreOffset(bool offset)
    {
        if (OnPracticeModeControlsAreOffset != null)
        {
            OnPracticeModeControlsAreOffset(offset);
        }
    }

    private ChordReminder chordReminderBackingField;
    /// <summary>
    /// Found among the menu manager's children on first access and cached once found. While it has
    /// not been found, every access searches again, so callers check it for null.
    /// </summary>
    private ChordReminder ChordReminder
    {
        get
        {
            if (chordReminderBackingField == null)
            {
                chordReminderBackingField = SingletonBehaviour<PrivarenMenuManager>.Instance.GetComponentInChildren<ChordReminder>();
            }

            return chordReminderBackingField;
        }
    }
    #endregion

    /// <summary>
    /// Layout for the YouTube overlay: a 400 by 225 box (a 16:9 ratio), moved 155 down on the y
    /// axis.
    /// </summary>
    private const float youTubeGuiYPosition = -155.0f;
    private readonly Vector2 youTubeGuiSize = new Vector2(400.0f, 225.0f);

    /// <summary>
    /// Overwritten from the settings on every EnterMainGameplay.
    /// </summary>
    private bool timingTexts = true;
    /// <summary>
    /// Read by OnPlaybackStatusChanged on the next Paused status and then set back to true. It
    /// starts false, so the first Paused status only shows the pause menu there if Pause set it to
    /// true beforehand. Pause(false) affects only one Paused status.
    /// </summary>
    private bool showPauseMenuOnPause = false;

    /// <summary>
    /// Stores whether the song should be restarted before playback is started.
    /// </summary>
    private bool needsRestart = true;

    /// <summary>
    /// Used both as the coroutine's frame wait and as the delay on EnterMainGameplay's emission.
    /// </summary>
    private const int FrameDelayForMainSceneLoading = 20;

    /// <summary>
    /// Maps single MIDI notes to transport actions. Only velocity 127 counts, and several notes are
    /// matched but do nothing. For example, 0x5d asks for a restart, which UserRequestedRestart may
    /// refuse, and then pauses either way.
    /// </summary>
    private void HandleMidiTransportControls(NativeMidiEvent message)
    {
        if (message.Velocity != 127)
        {
            return; // ignore note release and other secondary events
        }
        switch (message.MidiNote)
        {
            case 0x5b:
                UserRequestedRestart();
                break;
            case 0x5c:
                break;
            case 0x5d:
                UserRequestedRestart();
                Pause();
                break;
            case 0x5e:
                TogglePause();
                break;
            case 0x5f:
                TogglePracticeMode();
                break;
            case 0x60:
                break;
            case 0x61:
                break;
            case 0x62:
                // Skipping backward or forward applies only in practice mode.
                if (InPracticeMode)
                {
                    LanleTor.Instance.GetExerciseAudioTrack().SkipBackward();
                }
                break;
            case 0x63:
                if (InPracticeMode)
                {
                    LanleTor.Instance.GetExerciseAudioTrack().SkipForward();
                }
                break;
        }
    }

    /// <summary>
    /// Runs after the scenes are shown. It holds a recording, resets transposition, and lets a
    /// tunable instrument go through the tuning popup. It then enables gameplay, either through the
    /// tuner page's callback or after a frame wait. Choosing to go back ends the coroutine, so
    /// EnableGameplayMode never runs and InMainGamePlay stays false.
    /// </summary>
    private IEnumerator StartMainGameplay()
    {
        var micSignalFeeder = LanleTor.Instance.GetFeeder();
        if (recordingHandle == null && micSignalFeeder != null)
        {
            recordingHandle = micSignalFeeder.RequestRecording();
        }

        // Microphone permission prompt may cause us to lose our top menu context - make sure to take it back
        if (InterpolatedMenuPage<GenericChoicePopup>.Visible.Value) MenuPage<GenericChoicePopup>.Instance.OnBackPressed();

        var tunerWasInvolved = false;

        var exerciseSong = LanleTor.Instance.GetExerciseSong();
        var track = LanleTor.Instance.GetExerciseAudioTrack();
        if (track != null)
        {
            // Resetting to 0 on every start keeps one song's transposition from carrying over into
            // the next session.
            track.TransposeSemitones = 0;
        }
        TrackSynthesizers.SetMidiTransposeSemitones(0);

        if (ProfileManager.CurrentInstrument.IsTunable())
        {
            var tuner = SingletonBehaviour<TunerController>.Instance;
            tuner.Reset();

            if (tuner.ShouldShowTuningInfos())
            {
                tuner.ShowTuningInfos();
                while (tuner.GetTuningInfoStatus() == TunerController.TuningInfoPopupStatus.Showing)
                {
                    yield return null;
                }

                var tuningInfoStatus = tuner.GetTuningInfoStatus();
                if (tuningInfoStatus == TunerController.TuningInfoPopupStatus.ClosedUserChoseToGoBack)
                {
                    yield break;
                }

                // Transposing sets the evaluator's open strings to the transposed tuning and
                // shifts audio and MIDI by the negative height. For example, a height of 2 gives
                // TransposeSemitones of -2 and MIDI transposition of -2.
                if (tuningInfoStatus == TunerController.TuningInfoPopupStatus.ClosedUserChoseToTranspose)
                {
                    var transpositionHeight = tuner.GetTranspositionHeight();

                    if (exerciseSong != null)
                    {
                        exerciseSong.GetWelEvaluator()
                                    .SetOpenStringMidiNotes(tuner.GetRequiredTuning(applyTransposition: true));
                    }
                    
                    if (track != null)
                    {
                        track.TransposeSemitones = -transpositionHeight;
                    }
                    TrackSynthesizers.SetMidiTransposeSemitones(-transpositionHeight);
                }

                if (tuningInfoStatus == TunerController.TuningInfoPopupStatus.ClosedUserChoseToTune)
                {
                    // The tune choice is handled after this block. The tuner page opens with
                    // EnableGameplayMode as its callback, instead of the frame wait.
                    tunerWasInvolved = true;
                }
            }
        }

        if (tunerWasInvolved)
        {
            TunerMenuPage.Show(TunerUIType.Gameplay, EnableGameplayMode);
        }
        else
        {
            // When the tuner is not involved, gameplay is enabled only after
            // FrameDelayForMainSceneLoading frames.
            for (var delayCounter = 0; delayCounter < FrameDelayForMainSceneLoading; delayCounter++)
            {
                yield return null;
            }
            EnableGameplayMode();
        }
    }

    /// <summary>
    /// Returns at once if the tuner is already open. Playback is paused if it is playing. Each
    /// gameplay overlay that is open is pushed onto the menu stack and then closed, and CloseTuner
    /// reopens exactly those.
    /// </summary>
    public void OpenTuner(bool fromSongEndScreen = false)
    {
        if (InTuner)
            return;

        if (OnEnterTuner != null)
            OnEnterTuner();

        // Remembered so that CloseTuner can skip restoring gameplay menus when the tuner came from
        // the song end screen.
        isTunerOpenFromSongEndScreen = fromSongEndScreen;

        if (OnTunerOpen_MiniGame != null)
        {
            OnTunerOpen_MiniGame();
        }

        InTuner = true;
        if (IsPlaying())
            Pause();
        TunerMenuPage.Show(TunerUIType.Gameplay, null);
        PrivarenMenuManager.PushMenuToStackIfOpen("SongTimeLineUI");
        PrivarenMenuManager.PushMenuToStackIfOpen("Karaoke2DLyrics");
        PrivarenMenuManager.PushMenuToStackIfOpen("PracticeModeControlsUI");
        PrivarenMenuManager.PushMenuToStackIfOpen("MainGamePlayScoreUI");
        PrivarenMenuManager.PushMenuToStackIfOpen("PauseMenuTrigger");
        PrivarenMenuManager.CloseAllMenusInStack();
    }

    /// <summary>
    /// Returns at once if the tuner is closed. The tuner page is hidden before the early return for
    /// the song end screen, so that case also hides the tuner.
    /// </summary>
    public void CloseTuner()
    {
        if (!InTuner)
            return;

        if (OnExitTuner != null)
            OnExitTuner();

        InTuner = false;
        AnimatedMenuPage<TunerMenuPage>.Hide();

        // In that case, neither the pause menu nor the stacked menus are restored.
        if (isTunerOpenFromSongEndScreen)
        {
            return;
        }

        // A mini game's close handler takes the place of the pause menu, and the pause menu itself
        // appears only while in main gameplay.
        if (OnTunerClose_MiniGame != null)
        {
            OnTunerClose_MiniGame();
        }
        else if (InMainGamePlay)
            PauseMenuPage.Show();
        PrivarenMenuManager.OpenAllMenusInStack();
        PrivarenMenuManager.ClearMenuStack();
    }

    /// <summary>
    /// The visibility guard stops repeated calls from showing the screen again. The screen shown
    /// depends on whether this is a skill test. Afterwards the session is left through
    /// ExitMainGameplay.
    /// </summary>
    public void OpenSongEndScreen()
    {
        if (InterpolatedMenuPage<SongEndMenuPage>.Visible.Value)
            return;

        if (InSkillTest)
        {
            var task = MissionManager.CurrentTask as SkilltestMissionTask;
            if (task == null)
            {
                Debug.LogError("SkillTestTask was null after finishing song");
            }
            else
            {
                SkillTestEndMenuPage.Show(task);
            }
        }
        else
        {
            // A part index is passed only when exactly one part was played. For example, {2}
            // passes 2 and {0,1} passes null.
            var firstPartToIndexIfApplicable = LoadedPartIds.Length == 1 ? LoadedPartIds[0] : (int?)null;
            SongEndMenuPage.Show(new SongData(LoadedSongData, EvaluationInput.Latest.LoadedSongData.SongAndScore.Score), LanleTor.Instance.GetExerciseSong().Exercise, firstPartToIndexIfApplicable);
        }

        PrivarenMenuManager.PushMenuToStackIfOpen("ChordNotifierUI");
        PianoKeysUI.SetVisibleIfExists(false);
        ExitMainGameplay();
    }

    /// <summary>
    /// No-op when the screen is hidden. Restart calls this on every restart.
    /// </summary>
    public void CloseSongEndScreen()
    {
        if (!InterpolatedMenuPage<SongEndMenuPage>.Visible.Value)
            return;

        SongEndMenuPage.Hide();
        PianoKeysUI.SetVisibleIfExists(true);
    }
    
    
    /// <summary>
    /// The tuner cannot be toggled while the song end screen is showing.
    /// </summary>
    public void ToggleTuner()
    {
        if (InterpolatedMenuPage<SongEndMenuPage>.Visible.Value)
            return;
            
        if (InTuner)
            CloseTuner();
        else OpenTuner();
    }

    // Code shared between practice mode (and not practice mode) button press and flag setter.
    private void HandlePracticeModeMenus()
    {
        if (MiniGameMain.GameplayGame)
        {
            return;
        }

        if (InPracticeMode || OnboardingManager.InOnboardingMode)
        {
            if (!PrivarenMenuManager.IsMenuOpen("PracticeModeControlsUI"))
                PrivarenMenuManager.OpenMenu("PracticeModeControlsUI");
            if (PrivarenMenuManager.IsMenuOpen("MainGamePlayScoreUI"))
                PrivarenMenuManager.CloseMenu("MainGamePlayScoreUI");
        }
        else
        {
            if (PrivarenMenuManager.IsMenuOpen("PracticeModeControlsUI"))
                PrivarenMenuManager.CloseMenu("PracticeModeControlsUI");
            if (!PrivarenMenuManager.IsMenuOpen("MainGamePlayScoreUI"))
                PrivarenMenuManager.OpenMenu("MainGamePlayScoreUI");
        }
    }

    /// <summary>
    /// The event fires only on a real change, and analytics fire every time practice mode is set
    /// on. Leaving practice mode during gameplay resets the staff selection and restarts. For
    /// example, going from practice to normal play with LoadedStaffIndex 1 clears it to null, then
    /// calls Restart.
    /// </summary>
    public void SetPracticeMode(bool practiceMode, bool handleMenus = true)
    {
        var playbackModeChanged = practiceMode != InPracticeMode;

        InPracticeMode = practiceMode;
        if (playbackModeChanged && OnPracticeModeEnabled != null)
            OnPracticeModeEnabled(InPracticeMode);

        if (handleMenus)
        {
            HandlePracticeModeMenus();
        }

        // Restart song when leaving practice mode if song is playing.
        if (InMainGamePlay)
        {
            if (playbackModeChanged && !InPracticeMode)
            {
                if (LoadedStaffIndex != null)
                {
                    UseOnlySelectedStaff(null);
                }

                // ExitMainGameplay calls this with InMainGamePlay already false, so leaving a
                // session never restarts the song.
                Restart();
            }
        }

        if (practiceMode && LoadedSongData != null)
        {
            SongAnalytics.SongPracticeModeAccessed(LoadedSongData);
        }
    }

    // Used between songs to reset song modifications which could break other song
    public void ResetPracticeModeSettings()
    {
        // The playback speed is reset to 1 only while in practice mode.
        if (InPracticeMode)
        {
            LanleTor.Instance.GetExerciseAudioTrack().SetPlaybackSpeed(1.0f);
        }
    }

    /// <summary>
    /// Practice mode toggles only in gameplay, without the end screen, tuner or onboarding. In a
    /// skill test it toggles only on piano or in development mode.
    /// </summary>
    public void TogglePracticeMode()
    {
        if (!InMainGamePlay)
            return;
        if (InterpolatedMenuPage<SongEndMenuPage>.Visible.Value)
            return;
        if (InTuner)
            return;
        if (OnboardingManager.InOnboardingMode)
            return;
        if (InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano && !PrivarenSettings.DevelopmentMode)
            return;
        SetPracticeMode(!InPracticeMode);
    }

    public bool IsPlaying()
    {
        return LanleTor.Instance.IsPlaying();
    }

    private bool isTunerOpenFromSongEndScreen;

    /// <summary>The evaluator of the song played is published here from its start to its exit (the gameplay status
    /// notifier, the player's audio level and the active instrument listen to it).</summary>
    private GameplayServices gameplayServices;

    /// <summary>
    /// Zenject calls this to inject the services. EnableGameplayMode and ExitMainGameplay
    /// dereference gameplayServices, so injection must have run before either of them.
    /// </summary>
    [Zenject.Inject]
    void Construct(GameplayServices gameplayServices_)
    {
        gameplayServices = gameplayServices_;
    }

    /// <summary>
    /// OnDestroy undoes each subscription made here. The audio track subscription is the only place
    /// PlaybackState gets updated. The track is cleared and its speed set to 1, so no earlier audio
    /// or speed carries over.
    /// </summary>
    void Awake()
    {
        TrackSynthesizers = gameObject.AddComponent<BackgroundTrackSynthesizer>();
        
        InPracticeMode = false;
        InSkillTest = false;
        InTuner = false;

        RegisterSingleton();

        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
        audioTrack.PlaybackStateChanged += OnPlaybackStatusChanged;
        audioTrack.ClearAllAudioData();
        audioTrack.SetPlaybackSpeed(1.0f);
        LoadedGuitarProNotes = null;

        audioManager = SingletonBehaviour<PlatformAudioManager>.Instance;
        if (audioManager != null)
        {
            audioManager.DeviceUnplugged += HandleDeviceUnplugged;
        }

        NotationManager.OnNotationChanged += UpdateVisibleNotations;
    }

    /// <summary>
    /// Mirrors the track's state, and raises the pause menu only when a pause should show it.
    /// Playing always hides the pause menu. Listeners are told after the menu has been handled.
    /// </summary>
    private void OnPlaybackStatusChanged(PlaybackState status)
    {
        PlaybackState = status;

        // Opens pause menu when pausing song, unless in tuner or a mini game.
        if (PlaybackState == PlaybackState.Paused)
        {
            bool tunerOrMiniGameActive = InTuner || MiniGameMain.GameplayGame;
            if (showPauseMenuOnPause && InMainGamePlay && !tunerOrMiniGameActive)
            {
                PauseMenuPage.Show();
            }

            // Re-arms the flag, so that only the pause that came right after Pause(false) goes
            // without a menu.
            showPauseMenuOnPause = true;
        } else if (PlaybackState == PlaybackState.Playing)
        {
            PauseMenuPage.Hide();
        }

        if (OnPlayStatusChanged != null)
        {
            OnPlayStatusChanged(status);
        }
    }

    /// <summary>
    /// Unplugging an audio device pauses playback, and only if it is playing.
    /// </summary>
    private void HandleDeviceUnplugged()
    {
        if (IsPlaying())
        {
            Pause();
        }
    }

    void OnDestroy()
    {
        if (audioManager != null)
        {
            audioManager.DeviceUnplugged -= HandleDeviceUnplugged;
        }

        // The track is null-checked here, unlike in Awake, because teardown may happen after it is
        // gone.
        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
        if (audioTrack != null)
        {
            audioTrack.PlaybackStateChanged -= OnPlaybackStatusChanged;
        }

        SheetMusicStaffRenderer.DestroySheetMusicStaff();
        PianoKeysUI.DestroyPianoKeys();

        NotationManager.OnNotationChanged -= UpdateVisibleNotations;

        UnregisterSingleton();
    }

    /// <summary>
    /// Unity calls this with true when the application is paused, and playback is paused with it.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause && IsPlaying())
        {
            Pause();
        }
    }

    /// <summary>
    /// Development-only V key that swaps the background scene while in gameplay. It flips the
    /// static flag, disposes the first matching scene and loads the other one in its slot. For
    /// example, with the flag off, BackgroundScene is replaced by VideoKeyingBackgroundScene. With
    /// no matching scene, only the flag changes.
    /// </summary>
    private void HandleVideoKeyingSceneChange()
    {
        if (InMainGamePlay && PrivarenSettings.DevelopmentMode && Input.GetKeyDown(KeyCode.V))
        {
            loadVideoKeyingBgScene = !loadVideoKeyingBgScene;
            string sceneToLoad, sceneToUnload;
            if (loadVideoKeyingBgScene)
            {
                sceneToUnload = "BackgroundScene";
                sceneToLoad = "VideoKeyingBackgroundScene";
            }
            else
            {
                sceneToLoad = "BackgroundScene";
                sceneToUnload = "VideoKeyingBackgroundScene";
            }
            for (var i = 0; i < scenes.Length; ++i)
            {
                var scene = scenes[i];
                if (scene.SceneName == sceneToUnload)
                {
                    scene.Dispose();
                    scenes[i] = new AsyncScene(sceneToLoad, LoadSceneMode.Additive);
                    scenes[i].Show(null).Subscribe();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Polls once per frame. The playback range end is checked only while playing, but annotations
    /// get the position whenever in gameplay, paused included.
    /// </summary>
    void Update()
    {
        HandleVideoKeyingSceneChange();

        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
        if (IsPlaying())
        {
            var timeSpan = audioTrack.CurrentPlaybackPosition;
            var timedRangeEnd = LanleTor.Instance.GetExerciseSong().PlaybackRange.End;

            // Let's check if we should wrap around (unless a range-end handler takes it over)
            if (timeSpan > timedRangeEnd &&
                (PlaybackRangeEndHandler == null || !PlaybackRangeEndHandler.ShouldOverrideEndHandling()))
            {
                Debug.Log ("Playback time (in air) "+ timeSpan + " reached the song playback end time " + timedRangeEnd);
                // Branches are tried in this order: practice mode or a pending restart loops the
                // range, a mini game stops and reports the part's end, onboarding stops and loads
                // the next song, and otherwise the song ends. For example, with a range end of 30
                // s and a position of 30.02 s in practice mode, the range restarts.
                if (InPracticeMode || needsRestart)
                {
                    Restart();
                }
                else if (MiniGameMain.GameplayGame)
                {
                    // Make sure music stops
                    Stop();

                    if (OnEndOfPart_MiniGame != null)
                    {
                        OnEndOfPart_MiniGame();
                    }
                }
                else
                {
                    if (OnboardingManager.InOnboardingMode)
                    {
                        Stop();
                        // Guards against requesting the next song on every frame until
                        // EnterMainGameplay resets the flag.
                        if (!loadingNextSong)
                        {
                            loadingNextSong = true;
                            OnboardingManager.OnboardingSongs.PlayNextSong();
                        }
                    }
                    else
                    {
                        if (OnSongEnded != null)
                        {
                            OnSongEnded();
                        }

                        OpenSongEndScreen();
                    }
                }
            }

            // Runs on every playing frame, including the frame that just restarted or stopped.
            TrackSynthesizers.SetPlaybackPosition(timeSpan);
        }

        if (InMainGamePlay && audioTrack != null)
        {
            AnnotationProcessor.Update(audioTrack.CurrentPlaybackPosition);
        }
    }

    /// <summary>
    /// In exercise step mode, pause menu visibility decides between Play and Pause instead of
    /// IsPlaying. Nothing toggles while the tuner is open.
    /// </summary>
    public void TogglePause()
    {
        if (InTuner)
            return;
        if (LanleTor.Instance.GetExerciseSong().GetExerciseStepMode())
        {
            if (InterpolatedMenuPage<PauseMenuPage>.Visible.Value)
                Play();
            else
                Pause();
            return;
        }
        if (IsPlaying())
            Pause();
        else
            Play();
    }

    /// <summary>
    /// Returns false when the restart is refused. In a mini game it returns true without
    /// restarting.
    /// </summary>
    public bool UserRequestedRestart()
    {
        if (InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano && !PrivarenSettings.DevelopmentMode)
            return false;
        if (InTuner)
            return false;
        if (OnboardingManager.InOnboardingMode)
            return false;

        if (MiniGameMain.GameplayGame)
        {
            return true;
        }

        return Restart();
    }

    /// <summary>
    /// Always returns true. With an evaluator and a loaded song, it re-arms scoring, the chord
    /// reminder and practice statistics. It then starts the song, hides the pause menu and end
    /// screen, and raises the restart event. needsRestart stays true until everything has finished.
    /// </summary>
    public bool Restart()
    {
        needsRestart = true;

        var evaluator = LanleTor.Instance.GetExerciseSong().GetWelEvaluator();
        if (evaluator != null && LoadedSongData != null)
        {
            var profileManager = SingletonBehaviour<ProfileManager>.Instance;
            var username = profileManager != null && profileManager.Current != null ? profileManager.Current.Username : null;
            // The username falls back to an empty string when there is no profile or current user.
            username = username ?? String.Empty;
            evaluator.SetSongMetaData(LoadedSongData.SongId, LoadedSongData.Title, LoadedSongData.Level, username);

            // Scoring and the chord reminder are attached to the evaluator on every restart, not
            // only when the song loads; each play is scored from zero.
            SingletonBehaviour<ScoringHandler>.Instance.Reset();
            SingletonBehaviour<ScoringHandler>.Instance.ListenToEvaluation(evaluator);

            if (ChordReminder != null)
            {
                ChordReminder.ListenToEvaluation(evaluator);
            }

            SingletonBehaviour<ScoringHandler>.Instance.StartTrackingPracticeModeStatistics(LoadedSongData.SongId, LanleTor.Instance.GetExerciseSong(),
                                                                                        LanleTor.Instance.GetExerciseSong().GetExerciseAudioTrack());
        }

        LanleTor.Instance.GetExerciseSong().StartSong();
        UpdateBackgroundColor();
        PauseMenuPage.Hide();
        CloseSongEndScreen();
        if (OnSongRestarted != null)
            OnSongRestarted();
        needsRestart = false;
        return true;
    }

    /// <summary>
    /// The first Play after SetSongData goes through Restart, because needsRestart is true. Later
    /// calls resume the track where it stopped.
    /// </summary>
    public void Play()
    {
        if (needsRestart)
        {
            Restart();
        }
        else
        {
            LanleTor.Instance.GetExerciseAudioTrack().Play(true);
            UpdateBackgroundColor();
            PauseMenuPage.Hide();
            UpdateBackgroundColor();
        }
    }

    /// <summary>
    /// Pauses the track and stores showPauseMenu for the next Paused status. Outside mini games,
    /// the pause menu is also shown right here.
    /// </summary>
    public void Pause(bool showPauseMenu = true)
    {
        LanleTor.Instance.GetExerciseAudioTrack().Pause(false);
        Debug.Log("Calling System.GC.Collect() on pause");
        System.GC.Collect();

        showPauseMenuOnPause = showPauseMenu;
        if (!MiniGameMain.GameplayGame)
        {
            PauseMenuPage.Show();
        }
    }

    /// <summary>
    /// Makes the same track call as Pause, but without the pause menu, the collection or the flag,
    /// and raises OnSongStopped instead.
    /// </summary>
    public void Stop()
    {
        LanleTor.Instance.GetExerciseAudioTrack().Pause(false);

        if (OnSongStopped != null)
        {
            OnSongStopped();
        }
    }

    /// <summary>
    /// Searches the scenes on every call, and does nothing while no background camera controller is
    /// loaded.
    /// </summary>
    public void UpdateBackgroundColor()
    {
        var backgroundCameraController = GameObject.FindObjectOfType<BackgroundSceneCameraController>();
        if (backgroundCameraController != null)
        {
            backgroundCameraController.multiplierColorChanger.UpdateColor();
        }
    }

    /// <summary>
    /// Clears the audio, track players and exercise definitions, and nulls the loaded song
    /// references. Setting LoadedBackingTrack to null goes through ReferenceCounted.Assign.
    /// </summary>
    public void ClearSongData()
    {
        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
        audioTrack.ClearAllAudioData();
        TrackSynthesizers.DestroyTrackPlayers();
        var exerciseSong = LanleTor.Instance.GetExerciseSong();
        exerciseSong.ClearExerciseDefinitions();

        LoadedSongData = null;
        LoadedExerciseData = null;
        LoadedBackingTrack = null;
        LoadedPartIds = null;
        LoadedGuitarProNotes = null;
        LoadedMusicXmlNotes = null;
    }


    /// <summary>
    /// Set once the next onboarding song has been requested, and reset by EnterMainGameplay.
    /// </summary>
    private bool loadingNextSong = false;

    /// <summary>
    /// Fills the evaluator with the exercise restricted to the given parts and staff. Fresh, empty
    /// note and annotation containers are passed to LoadExercise and exposed as the Loaded*
    /// properties. When changeLoopTimes is true, the audio loop takes the new playback range. The
    /// exercise definition event, evaluation reset and session metrics follow.
    /// </summary>
    private void LoadExerciseToEvaluator(ExerciseScoreData exerciseData, int[] partIds, int? staffIndex = null, bool changeLoopTimes = true)
    {
        var exerciseSong = LanleTor.Instance.GetExerciseSong();

        LoadedPartIds = partIds ?? exerciseData.AllTimeSectionIndices;
        // Exactly one of the two note lists is non-null afterwards: Guitar Pro notes for GpExerciseData
        // exercises, MusicXML notes otherwise. UseOnlySelectedStaff and IsPossibleToSwitchStaves
        // depend on LoadedMusicXmlNotes being non-null.
        if (exerciseData is GpExerciseData)
        {
            LoadedGuitarProNotes = new GuitarProNotes();
            LoadedMusicXmlNotes = null;
        }
        else
        {
            LoadedGuitarProNotes = null;
            LoadedMusicXmlNotes = new List<List<MusicScore.Note>>();
        }
        LoadedExerciseAnnotations = new List<ExerciseAnnotation>();

        exerciseSong.LoadExercise(
            exerciseData,
            tempo: null,
            timeSectionIndices: LoadedPartIds,
            staffIndex: staffIndex,
            guitarProNotes: LoadedGuitarProNotes,
            loadedMusicXmlNotes: LoadedMusicXmlNotes,
            loadedAnnotations: LoadedExerciseAnnotations);

        // The flag goes to the playback range too, so switching staves keeps the current range and
        // loop.
        exerciseSong.UpdateSongPlaybackRange(changeLoopTimes);

        if (changeLoopTimes)
        {
            var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
            audioTrack.LoopStartTime = exerciseSong.PlaybackRange.Start;
            audioTrack.LoopEndTime = exerciseSong.PlaybackRange.End;
        }

        GlobalEventSystem.SendEvent(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, this, null);

        exerciseSong.ResetExerciseEvaluation();

        // Update session metrics from loaded song
        SingletonBehaviour<SessionMetrics>.Instance.OnNewSongLoaded(exerciseSong.GetExerciseEventCount());

    }

    /// <summary>
    /// Loads a song's exercise, backing track and synthesizers. Data is cleared only when the song
    /// differs from the one loaded, so passing the same Song object again skips the clear. The
    /// Loaded* references are assigned last, so the comparison above sees the previous song.
    /// </summary>
    private void SetSongData(LoadedSongData songData, int[] partIds)
    {
        Song song = songData.Song;
        ExerciseScoreData exerciseData = songData.Exercise;
        ReferenceCounted<BackingTrackSong> backingTrack = songData.BackingTrack;

        if (LoadedSongData != song)
            ClearSongData();

        if (MiniGameMain.GameplayGame && OnPracticeModeEnabled != null)
        {
            OnPracticeModeEnabled(InPracticeMode);
        }

        InSkillTest = song.IsSkillTest;

        // A skill test plays a random mixdown, and that mixdown becomes LoadedExerciseData.
        if (song.IsSkillTest)
            exerciseData = exerciseData.CreateRandomMixdown();

        exerciseData.ProcessFingeringInformation();

        // An Mp3 backing track marks the song as having audio, which turns the synthesized
        // background tracks off below.
        if (backingTrack != null && backingTrack.Target is Mp3Song)
        {
            song.ContainsAudio = true;
        }

        // The evaluator's instrument is selected before the exercise is loaded into it.
        SetEvaluatorForCurrentSyllabusInstrument();

        TimeGrid = exerciseData.CreateTimeGrid();

        TrackSynthesizers.LoadExerciseData(exerciseData, TimeGrid);
        TrackSynthesizers.PlaybackBackgroundTracks(!song.ContainsAudio);

        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
        audioTrack.SetAudioSource(backingTrack);

        LoadedStaffIndex = null;
        LoadExerciseToEvaluator(exerciseData, partIds, LoadedStaffIndex);

        LanleTor.Instance.GetExerciseSong().ApplyTimingThresholdsBasedOnSongLevel(song.Level);

        LanleTor.Instance.GetExerciseSong().SetCrosstalkData(songData.CrosstalkData);

        // Forces the first Play of this song to go through Restart.
        needsRestart = true;

        LoadedSongData = song;
        LoadedExerciseData = exerciseData;
        // Holds a separate reference obtained with Reference() rather than the caller's.
        LoadedBackingTrack = backingTrack != null ? backingTrack.Reference() : null;

        // Fired only after every Loaded* value is assigned, so listeners see a complete song.
        FireSongDataEvents();
    }

    /// <summary>
    /// Works only for MusicXML exercises with a loaded song, and a repeated index does nothing. The
    /// exercise is reloaded without touching loop times. Null selects all staves.
    /// </summary>
    public void UseOnlySelectedStaff(int? staffIndex)
    {
        if (LoadedMusicXmlNotes == null || LoadedSongData == null || LoadedPartIds == null)
        {
            Debug.LogWarning("May not call UseOnlySelectedStaff if no music score has been loaded.");
            return;
        }

        if (staffIndex == LoadedStaffIndex)
        {
            return;
        }

        LoadedStaffIndex = staffIndex;

        LoadExerciseToEvaluator(LoadedExerciseData, LoadedPartIds, LoadedStaffIndex, false);

        FireSongDataEvents();
    }

    /// <summary>
    /// False when nothing is loaded or the exercise uses Guitar Pro notes.
    /// </summary>
    public bool IsPossibleToSwitchStaves()
    {
        if (LoadedExerciseData == null)
        {
            return false;
        }

        if (LoadedMusicXmlNotes == null)
        {
            return false;
        }

        return LoadedExerciseData.IsPossibleToSwitchStaves;
    }

    // this is invoked when the new main scene is completely loaded
    private void EnableGameplayMode()
    {
        // Notations are shown before the flag is set and the entered stream fires.
        UpdateVisibleNotations();

        InMainGamePlay = true;
        mainGameplayEntered.OnNext(UniRx.Unit.Default);

        if (!MiniGameMain.GameplayGame)
        {
            PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToMainGamePlay");
        }

        // InMainGamePlay is already true here, so this call can restart when it turns practice
        // mode off.
        SetPracticeMode(StartInPracticeMode);

        // Publishes the evaluator to listeners until ExitMainGameplay publishes null.
        gameplayServices.MainGameplayEvaluator.OnNext(LanleTor.Instance.GetExerciseSong().GetWelEvaluator());

        if (!MiniGameMain.GameplayGame)
        {
            // Outside mini games, playback starts right away, and it goes through Restart because
            // SetSongData left needsRestart set.
            Play();
        }
        else if (MiniGameMain.GameplayGame)
        {
            if (OnBeginningOfPart_MiniGame != null)
            {
                OnBeginningOfPart_MiniGame();
            }
        }
    }

    private void UpdateVisibleNotations()
    {
        // Sheet music shows for the Staff or TabAndStaff notation.
        ShowSheetMusic(NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.Staff
                       || NotationManager.Instance.CurrentVisibleNotations == NotationManager.VisibleNotations.TabAndStaff);
    }

    private void SetEvaluatorForCurrentSyllabusInstrument()
    {
        ValidateDSPFiles.SelectInstrument(LanleTor.Instance.GetExerciseSong().GetWelEvaluator(), ProfileManager.CurrentInstrument);
    }

    /// <summary>
    /// Piano keys appear only for piano. The fretboard appears only for guitar-like instruments in
    /// SheetAndFretboard notation. The note duration flag is copied from the latest settings every
    /// time.
    /// </summary>
    private void ShowSheetMusic(bool show)
    {
        SheetMusicStaffRenderer.ShowSheetMusic(show);
        SheetMusicStaffRenderer.IsNoteDurationVisualisationEnabledOnTask = EvaluationInput.Latest.NoteDurationVisualisationEnabled;
        PianoKeysUI.ShowPianoKeys(show && ProfileManager.CurrentInstrument == Instrument.Piano);
        Fretboard.Show(show && NotationManager.GuitarLikeInstrument && NotationManager.Instance.CurrentGuitarNotation == NotationManager.GuitarNotation.SheetAndFretboard, ProfileManager.CurrentInstrument);
    }

    public static void UnloadExerciseAudioTrack()
    {
        var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();

        audioTrack.SetAudioSource(null);
    }

    /// <summary>
    /// Steps in order: release the recording, overlay and evaluator listeners, unload the audio
    /// source, route the menu navigator, close gameplay menus and scenes, clear the flags, stop,
    /// then notify. An explicit navigator event wins. Otherwise GoToNothing is sent outside
    /// onboarding and mini games.
    /// </summary>
    public void ExitMainGameplay(string menuNavigatorEvent = null)
    {
        Disposable.SafeDispose(ref recordingHandle);
        Disposable.SafeDispose(ref ytGuiPositioner);
        gameplayServices.MainGameplayEvaluator.OnNext(null);

        MidiInputFeeder.Instance.NewMidiEvent -= HandleMidiTransportControls;

        SingletonBehaviour<ScoringHandler>.Instance.StopListeningToEvaluation();

        if (ChordReminder != null)
        {
            ChordReminder.StopListeningToEvaluation();
        }

        UnloadExerciseAudioTrack();

        // Only YouTube backing tracks and the latest settings' song data are released here. Other
        // backing tracks stay referenced until ClearSongData or the next SetSongData.
        if (LoadedBackingTrack != null && LoadedBackingTrack.Target is YouTubeMediaPlaybackSource)
        {
            Disposable.SafeDispose(ref loadedBackingTrackBackingField);
            Disposable.SafeDispose(ref EvaluationInput.Latest.LoadedSongData);
            var audioTrack = LanleTor.Instance.GetExerciseAudioTrack();
            if (audioTrack != null)
                audioTrack.ClearAllAudioData();
            BackingTrackLoader.ClearAllCachedData();
        }

        if (menuNavigatorEvent != null)
        {
            PrivarenMenuManager.SendMenuNavigatorFSMEvent(menuNavigatorEvent);
        }
        else if (!OnboardingManager.InOnboardingMode && !MiniGameMain.GameplayGame)
        {
            PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
        }

        if (PrivarenMenuManager.IsMenuOpen("MainGamePlayScoreUI"))
            PrivarenMenuManager.CloseMenu("MainGamePlayScoreUI");
        if (PrivarenMenuManager.IsMenuOpen("PracticeModeControlsUI"))
            PrivarenMenuManager.CloseMenu("PracticeModeControlsUI");

        PauseMenuPage.Hide();

        Disposable.SafeDisposeAll(ref scenes);

        InMainGamePlay = false;
        InImportPreviewMode = false;

        // Called with menus untouched, after InMainGamePlay is cleared, so no restart happens.
        SetPracticeMode(false, false);
        Stop();

        SingletonBehaviour<ScoringHandler>.Instance.StopTrackingPracticeModeStatistics(LanleTor.Instance.GetExerciseAudioTrack());

        // Listeners run after OnSongStopped and after every flag has been cleared.
        if (OnExitMainGameplay != null)
            OnExitMainGameplay();

        SheetMusicStaffRenderer.DestroySheetMusicStaff();
        PianoKeysUI.DestroyPianoKeys();
        Fretboard.Show(false, Instrument.Guitar);
    }

    #region Youtube
    /// <summary>
    /// Exists only while a YouTube backing track's session is running.
    /// </summary>
    private IYoutubeGUIPositioner ytGuiPositioner;

    /// <summary>
    /// Does nothing when no YouTube overlay exists.
    /// </summary>
    public void ShowVideoIfPresent(bool show)
    {
        if (ytGuiPositioner != null)
            ytGuiPositioner.Show(show);
    }
    #endregion

    /// <summary>
    /// Raised after SetSongData and after each staff change.
    /// </summary>
    public static event Action<Song, ExerciseScoreData> OnExerciseDataLoaded;

    private void FireSongDataEvents()
    {
        if (OnExerciseDataLoaded != null)
            OnExerciseDataLoaded(LoadedSongData, LoadedExerciseData);
    }
}
