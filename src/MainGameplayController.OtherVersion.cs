/*
 * Runs one gameplay session for a loaded song, from entry through play to exit. EnterMainGameplay
 * closes any earlier session, shows tuning info, stores the song through SetSongData and shows the
 * 3D scenes. After frame delays, StartMainGameplay and then EnableGameplayMode start playback.
 * During play, Update checks the shared ExerciseAudioTrack against the ExerciseSong playback
 * range, handles the end of the song, and keeps the background synthesizer at the current
 * position. Tuner, pause, practice and mastery toggles switch between modes, keep menus and the
 * score display in step, and announce changes through static events. ExitMainGameplay tears down
 * subscriptions, UI and song data, then returns an observable that hides the scenes.
 */
using Assets.Scripts.DrasarenTools.Gui;
using MusicRepresentations;
using MusicRepresentations.MusicData;
using Drasaren.NativeMIDIPlugin;
using Drasaren.WelEvaluator;
using PhoneGuitarTab.Tablature.GuitarPro;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using MusicRepresentations.GuitarTab.MusicSymbols;
using LanleTor;

/// <summary>
/// Singleton MonoBehaviour, registered in Awake and unregistered in OnDestroy. Static code reaches
/// it through SingletonBehaviour&lt;MainGameplayController&gt;.Instance, as
/// ScenesForCurrentInstrument does.
/// </summary>
public class MainGameplayController : SingletonBehaviour<MainGameplayController> {

	/// <summary>
	/// These nested delegates shadow System.Action inside this class, so events declared with
	/// Action use them. The events that spell out System.Action use the framework delegate types
	/// instead.
	/// </summary>
	public delegate void Action();
	public delegate void Action<T>(T obj);

	/// <summary>
	/// Raised by FireSongDataEvents with the current song and exercise data, after SetSongData and
	/// after a staff switch.
	/// </summary>
	public static event System.Action<SongData, ExerciseData> OnExerciseDataLoaded;

	/// <summary>
	/// Raised by SetPracticeMode only when the value actually changes. SetSongData also raises it
	/// during mini-games, with the current value.
	/// </summary>
	public static event System.Action<bool> OnPracticeModeEnabled;

	public static event Action<bool> OnPracticeModeControlsAreOffset;

	/// <summary>
	/// Forwarded from the audio track on every playback state change, after the pause menu has been
	/// shown or hidden.
	/// </summary>
	public static event Action<PlaybackState> OnPlayStatusChanged;

	public static event Action OnSongRestarted;

	public static event Action OnSongEnded;

	public static event Action OnEnterTuner;

	public static event Action OnExitTuner;

	public static event Action OnSongStopped;

	/// <summary>
	/// Raised by EnableGameplayMode in place of Play when a mini-game is running.
	/// </summary>
	public static event Action OnBeginningOfPart_MiniGame;

	/// <summary>
	/// Raised when playback passes the range end without looping while a MiniGameMain instance
	/// exists.
	/// </summary>
	public static event Action OnEndOfPart_MiniGame;

	/// <summary>
	/// When CloseTuner finds a handler here, it raises this instead of showing the pause menu.
	/// </summary>
	public static event Action OnTunerClose_MiniGame;

	public static event Action OnTunerOpen_MiniGame;

	/// <summary>
	/// Raised during ExitMainGameplay after the session flags are reset and playback stopped, but
	/// before notation and song data are cleared.
	/// </summary>
	public static event Action OnExitMainGameplay;

	/// <summary>
	/// Static, so the choice outlives this instance. ScenesForCurrentInstrument reads it, and the
	/// development V key flips it.
	/// </summary>
	static bool loadVideoKeyingBgScene;

	/// <summary>
	/// EnterMainGameplay delays its emission by this many frames, and StartMainGameplay waits the
	/// same count before EnableGameplayMode starts play.
	/// </summary>
	private const int FrameDelayForMainSceneLoading = 20;
	/// <summary>
	/// Vertical offset passed to the YouTube GUI positioner together with youTubeGuiSize; the
	/// horizontal offset is 0.
	/// </summary>
	private const float YouTubeGuiYPosition = -155f;
	private readonly Vector2 youTubeGuiSize = new Vector2(400.0f, 225.0f);

	ZenjectSceneLoader sceneLoader;
	Drasaren.Microphone.MicSignalFeeder micFeeder;
	EvaluationState evaluationState;
	DiContainer container;
	NotationState notationState;

	/// <summary>
	/// Microphone recording request for the session. StartMainGameplay creates it only when it is
	/// null; exit and destroy dispose it.
	/// </summary>
	IDisposable recordingHandle;
	/// <summary>
	/// Scenes of the current session. They come from the launch args, the V-key toggle can swap
	/// one, and HideAllScenes hides and clears them.
	/// </summary>
	AsyncScene[] scenes;
	/// <summary>
	/// Counted reference to the backing track, taken with Reference() in StoreSongData and released
	/// by ClearSongData, ExitMainGameplay and OnDestroy.
	/// </summary>
	ReferenceCounted<BackingTrack> loadedBackingTrack;
	/// <summary>
	/// Set only when the loaded backing track is a YouTubeBackingTrack; otherwise it stays null
	/// after EnterMainGameplay.
	/// </summary>
	IYoutubeGUIPositioner ytGuiPositioner;

	/// <summary>
	/// Reactive holder that starts as null, so subscribers see each replacement of the exercise
	/// data, including the null that ClearSongData writes.
	/// </summary>
	readonly ReactiveProperty<ExerciseData> loadedExerciseData = new ReactiveProperty<ExerciseData>(null);
	public IObservable<ExerciseData> LoadedExerciseDataObservable {
		get { return loadedExerciseData; }
	}

	public ScoreAndAlignment SongAndScore { get; private set; }
	public SongData SongData { get; private set; }

	public ExerciseData LoadedExerciseData {
		get { return loadedExerciseData.Value; }
	}
	/// <summary>
	/// Set only when the original score is a GpFile; ClearSongData does not reset it.
	/// </summary>
	public ExerciseData LoadedExerciseDataFromConvertedScore { get; private set; }

	/// <summary>
	/// While true, Play goes through Restart instead of resuming. SetSongData sets it and Restart
	/// clears it.
	/// </summary>
	bool needsRestart = true;

	public BackgroundSynthesizer TrackSynthesizers {
		get { return backgroundSynthesizer; }
	}
	/// <summary>
	/// Selected time section ids. When no selection is given, LoadExerciseToEvaluator fills every
	/// index, so four time sections give {0, 1, 2, 3}.
	/// </summary>
	public int[] LoadedPartIds { get; private set; }
	public GpBeats LoadedGuitarProNotes { get; private set; }
	public List<ExerciseAnnotation> LoadedExerciseAnnotations { get; private set; }
	/// <summary>
	/// Null means all staves. ExitMainGameplay resets it, and UseOnlySelectedStaff changes it.
	/// </summary>
	public int? LoadedStaffIndex { get; private set; }

	public bool InPracticeMode { get; private set; }
	public bool InImportPreviewMode { get; private set; }
	public bool InSkillTest { get; private set; }
	public bool InTuner { get; private set; }
	public PlaybackState PlaybackState { get; private set; }
	/// <summary>
	/// Decides whether the next switch to pause shows the pause menu. Pause sets it, and
	/// OnPlaybackStateChanged re-arms it to true.
	/// </summary>
	bool showPauseMenuOnPause = false;

	BackgroundSynthesizer backgroundSynthesizer;

	/// <summary>
	/// Public field that UpdateBackgroundColor looks up again on each call.
	/// </summary>
	public BackgroundSceneCameraController BgCameraController;
	private PlatformAudioManager audioManager;
	/// <summary>
	/// Stops the next onboarding song from being requested more than once while playback stays past
	/// the end. EnterMainGameplay resets it.
	/// </summary>
	private bool loadingNextSong;

	/// <summary>
	/// Stored by OpenTuner so CloseTuner can skip the pause menu and score handling for tuners
	/// opened from the end screen.
	/// </summary>
	bool isTunerOpenFromSongEndScreen = false;
	/// <summary>
	/// Subscription to MIDI transport events, made only outside onboarding and mini-games and
	/// disposed in ExitMainGameplay.
	/// </summary>
	IDisposable midiConnection;

	/// <summary>
	/// Creates the synthesizer, registers the singleton and subscribes to audio track, device and
	/// notation events. It also clears the shared audio track and resets its speed to 1.0, so each
	/// controller starts from an empty track at normal speed.
	/// </summary>
	private void Awake()
	{
		backgroundSynthesizer = new BackgroundSynthesizer();
		InPracticeMode = false;
		InSkillTest = false;
		InTuner = false;

		RegisterSingleton();

		var audioTrack = ExerciseAudioTrack.Instance;
		audioTrack.PlaybackStateChanged += OnPlaybackStateChanged;
		audioTrack.PlaybackAudibleChanged += OnPlaybackAudibleChanged;
		audioTrack.ClearAllAudioData();
		audioTrack.SetPlaybackSpeed(1.0f);

		LoadedGuitarProNotes = null;

		audioManager = PlatformAudioManager.Instance;
		if (audioManager != null)
		{
			audioManager.DeviceUnplugged += HandleDeviceUnplugged;
		}

		ProfileSettings.OnNotationChanged += UpdateVisibleNotations;
	}

	/// <summary>
	/// Zenject calls this with the injected services. OnDestroy and the session methods use
	/// evaluationState, sceneLoader and notationState, so injection must happen before them.
	/// </summary>
	[Inject]
	public void Initialize(
		ZenjectSceneLoader sceneLoader_,
		Drasaren.Microphone.MicSignalFeeder micFeeder_,
		EvaluationState evaluationState_,
		DiContainer container_,
		NotationState notationState_)
	{
		sceneLoader = sceneLoader_;
		micFeeder = micFeeder_;
		evaluationState = evaluationState_;
		container = container_;
		notationState = notationState_;
	}

	/// <summary>
	/// Mirrors the audio track's state into PlaybackState. On pause, the menu appears only when
	/// armed, in main gameplay, outside the tuner and outside mini-games. On play, the menu trigger
	/// returns and the menu closes.
	/// </summary>
	private void OnPlaybackStateChanged(PlaybackState newPlayState) {
		PlaybackState = newPlayState;
		if (PlaybackState == PlaybackState.PauseState) {
			bool miniGameOpenedTunerFlag = InTuner || MiniGameMain.GameplayGame;

			if (showPauseMenuOnPause && InMainGamePlay
				&& !miniGameOpenedTunerFlag
				&& !MiniGameMain.GameplayGame) {
				PauseMenuPage.Show();
			}
			// Every transition to pause re-arms the flag, so Pause(showPauseMenu: false) only
			// affects the next pause transition.
			showPauseMenuOnPause = true;
		} else if (PlaybackState == PlaybackState.PlayState) {
			PauseMenuTrigger.Show();
			PauseMenuPage.Hide();
		}

		if (OnPlayStatusChanged != null) {
			OnPlayStatusChanged(newPlayState);
		}
	}

	/// <summary>
	/// Shows or hides the YouTube video to match audibility; does nothing when no YouTube track is
	/// loaded.
	/// </summary>
	private void OnPlaybackAudibleChanged(bool audible) {
		if (ytGuiPositioner == null) {
			return;
		}
		ytGuiPositioner.Show(audible);
	}

	/// <summary>
	/// Only pauses, with the menu, if audio is playing when the device is unplugged; nothing
	/// resumes it later.
	/// </summary>
	void HandleDeviceUnplugged()
	{
		if ( IsPlaying() ) 
		{
			// Pause song immediately
			Pause(showPauseMenu: true);
		}
	}

	/// <summary>
	/// Evaluator needs to be destroyed here to decouple it from the UnityEvent.
	/// </summary>
	private void OnDestroy()
	{
		// Publishing null detaches the evaluator from observers before the rest of the teardown.
		evaluationState.MainGameplayEvaluator.OnNext(null);

		if(audioManager != null)
		{
			audioManager.DeviceUnplugged -= HandleDeviceUnplugged;
		}

		var audioTrack = ExerciseAudioTrack.Instance;
		if (audioTrack != null)
		{
			audioTrack.PlaybackStateChanged -= OnPlaybackStateChanged;
		}

		SheetMusicStaffRenderer.DestroySheetMusicStaff();
		PianoKeysMenuPage.Hide();
		ProfileSettings.OnNotationChanged -= UpdateVisibleNotations;

		Disposable.SafeDispose(ref backgroundSynthesizer);
		Disposable.SafeDispose(ref recordingHandle);
		Disposable.SafeDispose(ref ytGuiPositioner);
		Disposable.SafeDispose(ref loadedBackingTrack);
		UnregisterSingleton();
	}

	/// <summary>
	/// Pauses with the menu when the app goes to the background during play; returning to the
	/// foreground does not resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if( pauseStatus ) {
			if ( IsPlaying() ) 
			{
				Pause(showPauseMenu: true);
			}
		}
	}

	/// <summary>
	/// Calling it again while InTuner is true does nothing. Both open events fire before InTuner is
	/// set, so handlers still see it false. Pausing here shows the pause menu. The later
	/// HandleScoreUI call hides the score because InTuner is now true.
	/// </summary>
	public void OpenTuner(bool isOpenedFromSongEndScreen = false) {
		if (InTuner) 
		{
			return;
		}
		if (OnEnterTuner != null) 
		{
			OnEnterTuner();
		}

		isTunerOpenFromSongEndScreen = isOpenedFromSongEndScreen;

		if (OnTunerOpen_MiniGame != null) 
		{
			OnTunerOpen_MiniGame();
		}

		InTuner = true;

		if (IsPlaying()) 
		{
			Pause(showPauseMenu: true);
		}
		TunerMenuPage<TunerMenuPage>.Show(TunerTab.Gameplay);

		PauseMenuTrigger.Hide();
		HandleScoreUI();
	}

	/// <summary>
	/// Calling it again while InTuner is false does nothing. When the tuner was opened from the
	/// song end screen, it returns after hiding the tuner page and leaves the menu trigger and
	/// score UI as they were.
	/// </summary>
	public void CloseTuner() {
		if (!InTuner) 
		{
			return;
		}
		if (OnExitTuner != null) 
		{
			OnExitTuner();
		}
		InTuner = false;

		TunerMenuPage.Hide();

		// Don't want to open the pause menu again if we close the tuner from the song end screen
		if (isTunerOpenFromSongEndScreen) 
		{
			return;
		}

		if(OnTunerClose_MiniGame != null) 
		{
			OnTunerClose_MiniGame();
		}
		else if (InMainGamePlay && !MiniGameMain.GameplayGame)
		{
			PauseMenuPage.Show();
		}

		PauseMenuTrigger.Show();
		HandleScoreUI();

	}

	/// <summary>
	/// Updates the task with song records when a SongPlayTask stage is running and records exist,
	/// then branches on play mode. In MainGameplay mode a failed song shows the failure page with
	/// its progress. Otherwise, the end page, skill test page or guided mission flag is chosen.
	/// Except for the early return when the end page is already visible, metrics are then reported
	/// and the session is exited.
	/// </summary>
	public void OpenSongEndScreen() {
		if (LaunchArgs.Latest.Task is SongPlayTask && PrivarenGameManager.IsStageRunning && ScoringHandler.Instance.CurrentSongRecords.Count > 0) {
			PrivarenGameManager.TaskRepository.ReadOnlyTask((SongPlayTask)LaunchArgs.Latest.Task).Update(ScoringHandler.Instance.CurrentSongRecords);
		}

		if (LaunchArgs.Latest.PlayMode == PrivarenPlayMode.MainGameplay) {
			bool failed = ScoringHandler.Instance.PlayerFailedInSong();

			if (failed) {
				// Fraction of the song reached. For example, a position of 45 s with a range end
				// of 90 s gives 0.5.
				float progress = (float)LanleTor.ExerciseAudioTrack.Instance.CurrentPlaybackPosition.TotalSeconds / (float)LanleTor.ExerciseSong.Instance.PlaybackRange.End.TotalSeconds;
				SongFailedMenuPage.Show(SongData, LoadedExerciseData, progress);
			} else {
				LessonManager.CloseSongEndScreen();
			}
		} else {
			if (MenuPage<SongEndMenuPage>.Visible.Value) {
				return;
			}
			if (InSkillTest) {
				var task = LaunchArgs.Latest.Task as SkillTestTask;
				if (task == null) {
					Debug.LogError("SkillTestTask was null after finishing song");
				} else {
					SkillTestEndMenuPage.Show(task);
				}
			} else if (GuidedMissionManager.CurrentTask != null && GuidedMissionManager.CurrentTask.ParentMission != null && GuidedMissionManager.CurrentTask.ParentMission.IsDirectLaunchEnabled) {
				if (MenuPage<GuidedMissionMenuPage>.Visible.Value) {
					MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
				}
			} else {
				// Passes a part id only when exactly one part is loaded, so {2} gives 2 and {0, 1}
				// gives null.
				var partId = LoadedPartIds.Length == 1 ? (int?)LoadedPartIds[0] : null;
				LessonManager.OpenSongEndScreen(SongData, LoadedExerciseData, partId);
			}
			PianoKeysMenuPage.SetVisibleIfExists(false);
		}

		SessionMetrics.AddCurrentSong(ScoringHandler.Instance.PlayerFailedInSong() ? "failed" : "succeeded");
		SongAnalyticsHelper.ReportSongAttempt(SongData);
		SongAnalyticsHelper.ReportSongVolume(SongData);
		AnalyticsManager.ReportValue(AnalyticsValue.Stars, ScoringHandler.Instance.CurrentSongRecords.Sum(_ => _.StarCount));

		// The exit teardown runs when ExitMainGameplay is called; subscribing starts hiding the
		// scenes, and the result is not awaited.
		ExitMainGameplay().Subscribe();
	}

	/// <summary>
	/// Acts only while the song end page is visible, and brings the piano keys back after closing
	/// it.
	/// </summary>
	public void CloseSongEndScreen() {
		if (!MenuPage<SongEndMenuPage>.Visible.Value) {
			return;
		}
		LessonManager.CloseSongEndScreen();
		PianoKeysMenuPage.SetVisibleIfExists(true);
	}

	/// <summary>
	/// Ignored while the song end page is visible.
	/// </summary>
	public void ToggleTuner() {
		if (MenuPage<SongEndMenuPage>.Visible.Value) {
			return;
		}
		if (InTuner) {
			CloseTuner();
		} else {
			OpenTuner();
		}
	}

	private void HandlePracticeModeMenus() {
		// Do nothing if the player is playing a mini-game - PracticeModeControlsUI is closed by the mini-games
		// themselves, and PracticeModeMenuPage is not opened for mini-games
		if ( MiniGameMain.GameplayGame ) 
		{
			return;
		}

		if (InPracticeMode) {
			PracticeModeControlsUI.Show();
		} else {
			PracticeModeControlsUI.Hide();
		}
	}

	/// <summary>
	/// Hides the score in practice mode, in the tuner, during onboarding, or when any mini-game
	/// type is set.
	/// </summary>
	private void HandleScoreUI() {
		if (InPracticeMode || InTuner || OnboardingSongController.InOnboardingMode || MiniGameMain.MiniGameType != MiniGame.None) {
			MainGamePlayScoreUI.Hide();
		} else {
			MainGamePlayScoreUI.Show();
		}
	}

	/// <summary>
	/// The event fires only on a real change. Leaving practice mode during main gameplay restores
	/// all staves and restarts the song, so the scored run starts fresh. Analytics are reported
	/// whenever value is true, even if it was already true.
	/// </summary>
	public void SetPracticeMode(bool value, bool showMenus = true) {
		var changed = value != InPracticeMode;
		InPracticeMode = value;
		if (changed && OnPracticeModeEnabled != null) {
			OnPracticeModeEnabled(InPracticeMode);
		}
		if (showMenus) {
			HandlePracticeModeMenus();
			HandleScoreUI();
		}
		if (InMainGamePlay && changed && !InPracticeMode) {
			if (LoadedStaffIndex.HasValue) {
				UseOnlySelectedStaff(null);
			}
			Restart();
		}
		if (value && SongData != null) {
			SongAnalyticsHelper.ReportPracticeModeActivated(SongData);
		}
	}

	/// <summary>
	/// Resets the speed only while practice mode is still on, so it has to be called before
	/// practice mode is left.
	/// </summary>
	public void ResetPracticeModeSettings() {
		if ( InPracticeMode ) {
			ExerciseAudioTrack.Instance.SetPlaybackSpeed(1.0f);
		}
	}

	/// <summary>
	/// Blocked outside main gameplay, on the end screen, in the tuner, during onboarding and in
	/// creative mode. It is also blocked in skill tests on any instrument except piano, unless
	/// development mode is on.
	/// </summary>
	public void TogglePracticeMode() {
		if ( !InMainGamePlay || MenuPage<SongEndMenuPage>.Visible.Value || InTuner || OnboardingSongController.InOnboardingMode || ( InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano && !PrivarenSettings.DevelopmentMode)) {
			return;
		}

		if (CreativeModeHandler.Enabled)
		{
			return;
		}

		SetPracticeMode(!InPracticeMode);
	}

	/// <summary>
	/// Uses CreativeModeHandler.Enabled as the current state: it hides the UI when enabled and
	/// shows it with the live track, evaluator, data and tempo otherwise. Not available in practice
	/// mode.
	/// </summary>
	public void ToggleMasteryMode() {
		if (!InMainGamePlay || MenuPage<SongEndMenuPage>.Visible.Value || InTuner || OnboardingSongController.InOnboardingMode || InPracticeMode ) {
			return;
		}

		if (!CreativeModeHandler.IsAvailable())
		{
			return;
		}

		if (CreativeModeHandler.Enabled)
		{
	        MasteryModeUI.Hide();
	    }
		else
		{
            MasteryModeUI.Show(ExerciseAudioTrack.Instance, ExerciseSong.Instance.GetWelEvaluator(), LoadedExerciseData, ExerciseSong.Instance.TempoTrack);
        }
    }

	public bool IsPlaying() {
		return ExerciseAudioTrack.Instance.IsPlaying;
	}

	/// <summary>
	/// Each frame, once the position passes the range end without looping, playback stops. Then one
	/// path follows: mini-games get the end-of-part event, onboarding asks for the next song once,
	/// and otherwise the song end screen opens. The synthesizer still gets the position in that
	/// same frame.
	/// </summary>
	void Update() {
		HandleVideoKeyingSceneChange();

		var audio = LanleTor.ExerciseAudioTrack.Instance;
		if (IsPlaying()) {
			var position = audio.CurrentPlaybackPosition;
			var songEnd = LanleTor.ExerciseSong.Instance.PlaybackRange.End;
			if(position > songEnd) {
				Debug.Log("Playback time (in air) "+position+" reached the song playback end time "+songEnd);
				if(!audio.Loop) {					
					Stop();
					if (MiniGameMain.Instance != null) {
						if (OnEndOfPart_MiniGame != null) {
							OnEndOfPart_MiniGame();
						}
					}
					else if (OnboardingSongController.InOnboardingMode) {
						if(!loadingNextSong) {
							loadingNextSong = true;
							OnboardingSongController.OnboardingSongs.PlayNext();
						}
					} else {
						if(OnSongEnded != null) OnSongEnded();
						OpenSongEndScreen();
					}
				}
			}
			// Runs on every playing frame, so the background synthesizer follows both position and
			// playback speed.
			backgroundSynthesizer.Play(position, audio.PlaybackSpeed);
		}
		if (audio != null && InMainGamePlay) {
			ElementsController.Update(audio.CurrentPlaybackPosition);
		}
	}

	/// <summary>
	/// Development-only V key. It flips the flag and replaces the first scene named like the one to
	/// hide with a new scene of the other name. If no scene matches, only the flag changes.
	/// </summary>
	void HandleVideoKeyingSceneChange() {
		if ( InMainGamePlay && PrivarenSettings.DevelopmentMode && Input.GetKeyDown(KeyCode.V) ) {			
			loadVideoKeyingBgScene = !loadVideoKeyingBgScene;
			string toBeHiddenScene;
			string toBeShownScene;
			if ( loadVideoKeyingBgScene ) {
				toBeHiddenScene = "BackgroundScene";
				toBeShownScene = "VideoKeyingBackgroundScene";
			} else {
				toBeShownScene = "BackgroundScene";
				toBeHiddenScene = "VideoKeyingBackgroundScene";
			}

			for ( int i = 0; i < scenes.Length; i++ ) {
				if ( scenes[i].SceneName == toBeHiddenScene ) {
					scenes[i].Hide().Subscribe();
					scenes[i] = AsyncScene.Create( sceneLoader, toBeShownScene );
					scenes[i].Show().Subscribe();
					return;
				}
			}
 		}
	}

	/// <summary>
	/// IsPlayingStart also counts as playing, so a press during the start phase pauses instead of
	/// calling Play.
	/// </summary>
	public void TogglePause() {
		if (InTuner) {
			return;
		}
		if ( ExerciseAudioTrack.Instance.IsPlaying || ExerciseAudioTrack.Instance.IsPlayingStart ) {
			Pause(showPauseMenu: true);
		} else {
			Play();
		}
	}

	/// <summary>
	/// When a MiniGameMain instance exists, the request toggles the mini-game's pause instead of
	/// restarting the song.
	/// </summary>
	public void UserRequestedRestart() {
		if ( InSkillTest && ProfileManager.CurrentInstrument != Instrument.Piano && !PrivarenSettings.DevelopmentMode) {
			// Restart is disabled for skill tests, but it's acceptable to call it in the background
			return;
		}
		if (InTuner) {
			return;
		}
		if (OnboardingSongController.InOnboardingMode) {
			return;
		}
		if(MiniGameMain.Instance != null)
		{
			MiniGameMain.Instance.TogglePause();
		}
		else
		{
			Restart();
		}
	}

	/// <summary>
	/// Reconnects the evaluator to scoring with the song metadata, then restarts the song and
	/// resets the menus. It clears needsRestart, so later Play calls resume instead of restarting.
	/// If the headset reminder should show, play is paused right after the restart.
	/// </summary>
	public void Restart() {
		
		var welEvaluator = ExerciseSong.Instance.GetWelEvaluator();
		var song_info = SongData;
		if (welEvaluator != null && song_info != null) {
			var profileMgr = ProfileManager.Instance;
			// Falls back to an empty name when there is no profile manager, no current profile or
			// no username.
			var profileName = ((profileMgr != null && profileMgr.Current != null) ? profileMgr.Current.Username : null) ?? string.Empty;
			welEvaluator.SetSongMetaData( song_info.SongId, song_info.Title, song_info.Level, profileName );
			// Make sure to not pause the evaluation after it was set by the TunerController
			welEvaluator.PauseEvaluation = false;
			ScoringHandler.Instance.ListenToEvaluation(welEvaluator);

			// The chord reminder follows the evaluator only in scored runs, not in practice mode.
			if ( !InPracticeMode ) 
			{
				ChordNotifierUI.Show();
				ChordNotifierUI.Instance.ChordReminder.ListenToEvaluation( welEvaluator );
			}

			ScoringHandler.Instance.StartTrackingPracticeModeStatistics(
				SongData.SongId,
				ExerciseSong.Instance,
				ExerciseAudioTrack.Instance );
		}
		ExerciseSong.Instance.Restart();
		UpdateBackgroundColor();

		PauseMenuPage.Hide();
		Lyrics2DMenuPage.Show();
		CloseSongEndScreen();
		if (OnSongRestarted != null) {
			OnSongRestarted();
		}
		needsRestart = false;

		if (WiredHeadsetControlsReminder.ShouldShow) {
			Pause(showPauseMenu: true);
			PauseMenuTrigger.Show();
		}
	}

	/// <summary>
	/// The first Play after SetSongData goes through Restart, because needsRestart is still true.
	/// </summary>
	public void Play() {
		if (needsRestart){
			Restart();
		} else {
			ExerciseAudioTrack.Instance.Play(playActionFeedbackSound: true);
			ExerciseSong.Instance.GetWelEvaluator().PauseEvaluation = false;
			UpdateBackgroundColor();

			PauseMenuPage.Hide();
			UpdateBackgroundColor();
		}
	}

	/// <summary>
	/// With pauseScore false, the audio pauses but evaluation keeps running.
	/// </summary>
	public void Pause(bool showPauseMenu = true, bool pauseScore = true) {
		ExerciseAudioTrack.Instance.Pause();
		ExerciseSong.Instance.GetWelEvaluator().PauseEvaluation = pauseScore;

		System.GC.Collect();

		// Stored for OnPlaybackStateChanged, which reads it when the pause state arrives and then
		// re-arms it.
		showPauseMenuOnPause = showPauseMenu;
		if ( showPauseMenu && !MiniGameMain.GameplayGame) 
			PauseMenuPage.Show();
	}

	/// <summary>
	/// Only pauses the track and raises OnSongStopped; the position is left where it is.
	/// </summary>
	public void Stop() {
		
		ExerciseAudioTrack.Instance.Pause();

		if (OnSongStopped != null) {
			OnSongStopped();
		}
	}

	/// <summary>
	/// Looks the camera controller up on every call, so a replaced background scene is picked up.
	/// </summary>
	public void UpdateBackgroundColor() {
		BgCameraController = UnityEngine.Object.FindObjectOfType<BackgroundSceneCameraController>();

		if (BgCameraController != null)
			BgCameraController.multiplierColorChanger.UpdateColor();
	}

	/// <summary>
	/// Clears audio, synthesizer, exercise definitions, song, exercise data, backing track, part
	/// ids and GpFile notes. It leaves SongAndScore, annotations, the staff index and the converted
	/// data untouched.
	/// </summary>
	public void ClearSongData() {
		var audio = ExerciseAudioTrack.Instance;
		audio.ClearAllAudioData();
		backgroundSynthesizer.Clear();
		var exercise = LanleTor.ExerciseSong.Instance;
		exercise.ClearExerciseDefinitions();
		SongData = null;
		loadedExerciseData.Value = null;
		Disposable.SafeDispose(ref loadedBackingTrack);
		LoadedPartIds = null;
		LoadedGuitarProNotes = null;
	}

	/// <summary>
	/// Loads the exercise into ExerciseSong and rebuilds the GpFile helpers when they apply. It
	/// then records the part ids and sets the playback range, with preroll only when there is no
	/// video backing track. When setPlaybackRange is true, the loop points follow the range, and
	/// with preroll the track seeks to its start. Finally it notifies listeners and resets
	/// evaluation.
	/// </summary>
	private void LoadExerciseToEvaluator(ExerciseData exerciseData, ScoreAndAlignment songAndScore, int[] selectedParts, bool setPlaybackRange = true) {
			
		var song = LanleTor.ExerciseSong.Instance;
		song.LoadExercise(exerciseData);

		if (songAndScore.OriginalScore is GpFile) {
			LoadedGuitarProNotes = new GpBeats();
			LoadedGuitarProNotes.ParseBeats(exerciseData.GpBeats());

			MusicScore.Utilities.CalculateMeasureTickableTimesInSeconds(songAndScore.Score,exerciseData.TimeGrid);
			LoadedExerciseDataFromConvertedScore = songAndScore.ToExerciseData(selectedParts, null, false, null, saveChanges: false);
		} else {
			LoadedGuitarProNotes = null;
		}

		// Null selectedParts means every time section, by index.
		LoadedPartIds = selectedParts ?? Enumerable.Range(0, exerciseData.TimeSections.Count).ToArray();
		bool shouldUsePrerollMetronome = ShouldUsePrerollMetronome(LoadedExerciseData);
		// Preroll handling is skipped when a YouTube or interactive video backing track is loaded.
		bool playBackingTrack = !YouTubeBackingTrackLoaded() && !InteractiveVideoBackingTrackLoaded();
		song.UpdateSongPlaybackRange(shouldUsePrerollMetronome && playBackingTrack);
		if (setPlaybackRange) {
			var track = ExerciseAudioTrack.Instance;
			track.LoopStartTime = song.PlaybackRange.Start;
			track.LoopEndTime = song.PlaybackRange.End;
			if (shouldUsePrerollMetronome && playBackingTrack) {
				track.SeekPlaybackPosition(song.PlaybackRange.Start, true, true);
			}
		}

		MessageSystem.SendMessage(MessageSystem.MessageType.ExerciseDefinitionChanged, this, null);
		song.ResetExerciseEvaluation();

		SessionMetrics.Instance.OnNewSongLoaded(song.GetExerciseEventCount());
	}

	/// <summary>
	/// Builds events from the score up to endTimeSectionId for the given parts. It keeps current
	/// events starting before the end of MGPMBlocks.CurrentLastEvent and new events starting at or
	/// after that time. With an end of 12 s, old events before 12 s stay and new ones from 12 s on
	/// follow. With no last event, the cut is at zero, so only new events remain.
	/// </summary>
	public void AppendExerciseData(ScoreAndAlignment score, int endTimeSectionId, int[] partIds) {
		TimeSpan silenceTimeSpan = TimeSpan.Zero;

		var welEvaluator = ExerciseSong.Instance.GetWelEvaluator();
		var args = new ExerciseLoader.Args(
			score.OriginalScore,
			score.AlignmentMetaDataInfo,
			endTimeSectionId,
			welEvaluator.SelectedInstrument,
			score.StrummingDisplayMode
		).SelectParts(partIds);

		var newExerciseData = ExerciseLoader.ScoreToExerciseEvents(args);

		ExerciseEvent lastEventInCurrentExerciseData = MGPMBlocks.CurrentLastEvent;
		{
			silenceTimeSpan = lastEventInCurrentExerciseData != null ? lastEventInCurrentExerciseData.Time.End : TimeSpan.Zero;
		}

		// TakeWhile and SkipWhile stop at the first event that fails the test, so the cut is clean
		// only if events are ordered by start time.
		var startHalfBeatsOfEventsToAdd = LoadedExerciseData.EnumerateEvents().TakeWhile(_=>_.Time.Start < silenceTimeSpan).ToList();

		var eventsToAdd = newExerciseData.EnumerateEvents().SkipWhile(_ => _.Time.Start < silenceTimeSpan ).ToList();
		var newPartRanges = newExerciseData.PartsInfo.Select(_ => _.Range).ToList();
		var newPartIds = newExerciseData.PartsInfo.Select(_ => _.PartId).ToList();
		{
			// Score and Staff stay from the current data; everything else comes from the newly
			// built exercise.
			loadedExerciseData.Value = new ExerciseData(
				LoadedExerciseData.Score,
				newExerciseData.ExerciseTrackId,
				newPartIds,
				newExerciseData.TuningNotes,
				ExerciseEvent.SpliceEvents(startHalfBeatsOfEventsToAdd, eventsToAdd),
				newExerciseData.Annotations,
				newExerciseData.TimeGrid,
				newExerciseData.TimeSections,
				newPartRanges,
				LoadedExerciseData.Staff
			);
		}
		// Only the evaluator and listeners are updated here; the playback range and background
		// synthesizer stay as they were.
		welEvaluator.LoadExercise(LoadedExerciseData);
		MessageSystem.SendMessage(MessageSystem.MessageType.ExerciseDefinitionChanged, this, null);
	}

	/// <summary>
	/// Stores a newly loaded song and rebuilds everything that depends on it: the evaluator
	/// instrument, audio source, exercise, background synthesizer, timing thresholds and crosstalk.
	/// It ends by setting needsRestart and firing the song data events.
	/// </summary>
	void SetSongData( SongLoaderArgs songArgs, int[] partIds) {
		ExerciseData exercise;
		// When the args' staff differs from the selected staff, for example 1 against null, the
		// exercise is rebuilt from the score.
		if (songArgs.ExerciseData.Staff != LoadedStaffIndex) {
			// In order to load the correct staff from the score, we need to temporarily convert
			// ScoreAndAlignment into ExerciseData and select the appropriate staff.
			exercise = songArgs.SongAndScore.ToExerciseData(partIds, LoadedStaffIndex, false, null, saveChanges: true);
		} else {
			exercise = songArgs.ExerciseData;
		}

		var songData = songArgs.Song;
		var songAndScore = songArgs.SongAndScore;
		var backingTrack = songArgs.BackingTrack;

		// If the song doesn't match, clear the old song data first
		if (SongData != songData) {
			ClearSongData();
		}

		if (MiniGameMain.GameplayGame && OnPracticeModeEnabled != null) {
			OnPracticeModeEnabled(InPracticeMode);
		}

		// Set on every load, so a skill test flag never carries over to the next song.
		InSkillTest = songData.IsSkillTest;
		if (songData.IsSkillTest) {
			ScoreRandomizer.RandomizeScoreForSkillTest(exercise.Score);
		}

		// With a video backing track, mark the song as containing an audio backing track.
		if (backingTrack != null && backingTrack.Target is VideoBackingTrack) {
			songData.ContainsAudio = true;
		}

		SetEvaluatorForCurrentSyllabusInstrument();
		StoreSongData(songArgs, exercise);

		var audioTrack = ExerciseAudioTrack.Instance;
		audioTrack.SetAudioSource(backingTrack);

		// LoadedExerciseData is the exercise just stored by StoreSongData.
		LoadExerciseToEvaluator(LoadedExerciseData, SongAndScore, partIds, setPlaybackRange: true);

		// The third argument is true when no audio track is loaded; the fourth tells the
		// synthesizer whether preroll applies.
		backgroundSynthesizer.Generate(songAndScore, exercise.TimeGrid, !audioTrack.HasAudioTrackLoaded(), ShouldUsePrerollMetronome(LoadedExerciseData));

		var song = LanleTor.ExerciseSong.Instance;

		// Evaluator timing thresholds are applied based on the song's level
		song.ApplyTimingThresholdsBasedOnSongLevel( songData.Level );

		// Set crosstalk data
		song.SetCrosstalkData(songArgs.CrosstalkData);

		// Forces the first Play after loading to go through Restart.
		needsRestart = true;

		FireSongDataEvents();
	}

	/// <summary>
	///	If possible, switches the loaded ExerciseData to use only the selected staff from ScoreAndAlignment,
	/// and regenerates all the audio definitions and notation definitions to be consistent.
	///
	/// Does nothing if ScoreAndAlignment is not present or the currently selected staff is already the same as
	/// given as parameter.
	/// </summary>
	/// <param name="staffIndex">The staff to use, or null to use all staves in the score</param>
	public void UseOnlySelectedStaff(int? staffIndex) {
		if (!IsPossibleToSwitchStaves()) {
			Debug.LogWarning("May not call UseOnlySelectedStaff if no music score has been loaded.");
			return;
		}
		if (staffIndex == LoadedStaffIndex) {
			return;
		}
		// Rebuilt from the score with the current parts; saveChanges is true, as in SetSongData.
		loadedExerciseData.Value = SongAndScore.ToExerciseData(LoadedPartIds, staffIndex, false, null, saveChanges: true);
		LoadedStaffIndex = staffIndex;

		// setPlaybackRange is false, so loop points and the playback position stay where they are.
		LoadExerciseToEvaluator(LoadedExerciseData, SongAndScore, LoadedPartIds, setPlaybackRange: false);
		FireSongDataEvents();
	}

	/// <summary>
	/// Annotations come from the args' own exercise data, even when a rebuilt exercise is stored.
	/// </summary>
	void StoreSongData(SongLoaderArgs songArgs, ExerciseData exerciseData) {
		SongData = songArgs.Song;
		SongAndScore = songArgs.SongAndScore;
		loadedBackingTrack = songArgs.BackingTrack != null ? songArgs.BackingTrack.Reference() : null;
		LoadedExerciseAnnotations = songArgs.ExerciseData.Annotations;
		loadedExerciseData.Value = exerciseData;
	}

	/// <summary>
	/// Requires both the exercise data and the score; the score decides for the song's exercise
	/// track.
	/// </summary>
	public bool IsPossibleToSwitchStaves() {
		if (LoadedExerciseData == null || SongAndScore == null) {
			return false;
		}
		return LoadedExerciseData.Score.IsPossibleToSwitchStaves(SongData.ExerciseTrackId);
	}

	/// <summary>
	/// True only from EnableGameplayMode until ExitMainGameplay, and many entry points check it.
	/// </summary>
	public bool InMainGamePlay { get; private set; }

	/// <summary>
	/// Picks scenes by instrument. Guitar-like instruments get the background plus
	/// Gameplay3DElements, voice gets the background plus Gameplay3DVoice, and others get only the
	/// background. Uses the singleton's injected scene loader.
	/// </summary>
	public static AsyncScene[] ScenesForCurrentInstrument() {
		// 3D Elements for Gameplay
		string backgroundSceneName = loadVideoKeyingBgScene ? "VideoKeyingBackgroundScene" : "BackgroundScene";
		string[] sceneNames;
		if (ProfileSettings.GuitarLikeInstrument) {
			sceneNames = new[] { backgroundSceneName, "Gameplay3DElements" };
		} else if (ProfileSettings.IsVoice) {
			sceneNames = new[] { backgroundSceneName, "Gameplay3DVoice" };
		} else {
			sceneNames = new[] { backgroundSceneName };
		}
		return sceneNames
			.Select(_ => AsyncScene.Create( SingletonBehaviour<MainGameplayController>.Instance.sceneLoader, _ )).ToArray();
	}

	/// <summary>
	/// Drops the scene list at once, before the hides complete. With no scenes it completes
	/// immediately with one unit.
	/// </summary>
	IObservable<Unit> HideAllScenes() {
		var ret = scenes != null
			? scenes.Select(_ => _.Hide())
				.WhenAll()
			: Observable.Return(Unit.Default);
		scenes = null;
		return ret;
	}

	/// <summary>
	/// Deferred, so nothing runs until subscribed. An active session is exited first and scoring is
	/// reset. If the tuning info step yields false, the mini-game end menu exits and no song loads.
	/// Otherwise, the song is stored, the YouTube video is placed, and the scenes are shown before
	/// StartMainGameplay runs.
	/// </summary>
	public IObservable<Unit> EnterMainGameplay(LaunchArgs args) {


		return Observable.Defer( () => InMainGamePlay ? ExitMainGameplay() : Observable.ReturnUnit() )
			.ContinueWith( _ =>
			{
				ScoringHandler.Instance.Reset();
				return SingletonBehaviour<TunerController>.Instance.ShowTuningInfoIfNeeded( args );
			} )
			.SelectMany( read => {

				if(!read)
				{
					if (MiniGameMain.Instance.MiniGameMenus.endGO.GetComponent<MiniGameEndMenu>() != null)
					{
						MiniGameMain.Instance.MiniGameMenus.endGO.GetComponent<MiniGameEndMenu>().ExitPressed();
					}
					return Observable.ReturnUnit();					
				}

				scenes = args.Scenes;
				SetSongData(args.LoadedSongData, args.TimeSectionIds);
				loadingNextSong = false;
				InImportPreviewMode = args.ImportPreviewMode;


				// Any positioner from the previous song is dropped before a new one is made for a
				// YouTube track.
				Disposable.SafeDispose(ref ytGuiPositioner);
				var backingTrack = loadedBackingTrack != null ? loadedBackingTrack.Target as YouTubeBackingTrack : null;
				if ( backingTrack != null ) {
					ytGuiPositioner = backingTrack.PlaybackSource.GetGUIPositioner();
					ytGuiPositioner.Position( youTubeGuiSize, new Vector2( 0.0f, YouTubeGuiYPosition ) );
					ytGuiPositioner.Show( true );
				}

				// Wait for all 3D scenes to be loaded before continuing
				return scenes.Select( _ => _.Show() ).WhenAll().Do( _ =>
				{
					// Runs once every scene's Show has completed; the emission then waits
					// FrameDelayForMainSceneLoading more frames.
					StartMainGameplay( args );

					// Monitor the MIDI transport controls, if such exist.
					if ( !OnboardingSongController.InOnboardingMode && !MiniGameMain.GameplayGame)
						midiConnection = SingletonBehaviour<MidiInputFeeder>.Instance.MidiEvent.Subscribe( HandleMidiTransportControls );
				} ).DelayFrame(FrameDelayForMainSceneLoading);
			} );
	}

	private bool YouTubeBackingTrackLoaded() {
		return loadedBackingTrack != null && loadedBackingTrack.Target as YouTubeBackingTrack != null;
	}

	private bool InteractiveVideoBackingTrackLoaded() {
		return loadedBackingTrack != null && loadedBackingTrack.Target as InteractiveVideoBackingTrack != null;
	}

	public void PracticeModeControlsAreOffset(bool value) {
		if (OnPracticeModeControlsAreOffset != null) {
			OnPracticeModeControlsAreOffset(value);
		}
	}

	/// <summary>
	/// Events with a velocity other than exactly 127 are dropped. The note numbers are matched
	/// through the named constants. The rewind-and-pause button restarts and then pauses with the
	/// menu. Rewind-from-start, stop and record do nothing.
	/// </summary>
	private void HandleMidiTransportControls(NativeMidiEvent aEvent) {
		if (aEvent.Velocity != 127) {
			// Ignore note on and off events
			return;
		}
		// MCU transport buttons
		const int rewindFromParts = 91;
		const int rewindFromStart = 92;
		const int rewindFromStartAndPause = 93;
		const int playButton = 94;
		const int songEditMode = 95;
		const int stop = 96;
		const int record = 97;
		const int skipToPrevPart = 98;
		const int skipToNextPart = 99;
		switch (aEvent.MidiNote) {
			case rewindFromParts:
				UserRequestedRestart();
				break;
			case rewindFromStartAndPause:
				{
					UserRequestedRestart();
					Pause();
				}
				break;
			case playButton:
				TogglePause();
				break;
			case songEditMode:
				TogglePracticeMode();
				break;
			case rewindFromStart:
			case stop:
			case record:
				break;
			case skipToPrevPart:
				SkipParts(-1, ExerciseAudioTrack.Instance);
				break;
			case skipToNextPart:
				SkipParts(1, ExerciseAudioTrack.Instance);
				break;
		}
	}

	/// <summary>
	/// Requests the microphone, closes an open choice popup and applies transposition to the audio
	/// track and synthesizer. Open string notes are set only for a nonzero transpose.
	/// EnableGameplayMode follows after the frame delay.
	/// </summary>
	private void StartMainGameplay(LaunchArgs args) {

		// Start recording microphone, if not already recording.
		// This doesn't cancel any previously requested recording but allows multiple something requests.
		if (recordingHandle == null)
			recordingHandle = micFeeder.RequestRecording();

		// Close any popups
		if (MenuPage<GenericChoicePopup>.Visible.Value) {
			MenuPage<GenericChoicePopup>.Instance.OnBackPressed();
		}

		// Apply tuning and transposition semitones
		var song = LanleTor.ExerciseSong.Instance;
		var audio = LanleTor.ExerciseAudioTrack.Instance;
		if (song != null && args.TransposeSemitones != 0) {
			song.GetWelEvaluator().SetOpenStringMidiNotes(args.Tuning, -1);
		}
		if (audio != null) {
			audio.TransposeSemitones = args.TransposeSemitones;
		}
		backgroundSynthesizer.SetTransposeSemitones(args.TransposeSemitones);

		Hacks.WaitFrames(this, FrameDelayForMainSceneLoading, () =>
		{
			EnableGameplayMode(args);
		});
	}

	/// <summary>
	/// True when the first event starts under 1 s, so an onset of 0.5 s gives true and 2 s gives
	/// false. Null or empty exercises give false.
	/// </summary>
	private static bool ShouldUsePrerollMetronome(ExerciseData exerciseData) {
		if (exerciseData == null) {
			return false;
		}
		var firstEvent = exerciseData.EnumerateEvents().FirstOrDefault();
		var hasPreroll = false;
		if (firstEvent != null) {
			hasPreroll = firstEvent.Onset < TimeSpan.FromSeconds(1.0);
		}
		return hasPreroll;
	}

	/// <summary>
	/// InMainGamePlay is set before SetPracticeMode. Turning practice mode on never restarts, and
	/// the later Play still goes through Restart because needsRestart is set. In mini-games, the
	/// begin event replaces Play and the timeline is hidden. The evaluator is published last.
	/// </summary>
	private void EnableGameplayMode(LaunchArgs args) {

		// Show the correct Background Video
		ShowVideoIfPresent(true);

		// Show notations as they were specified in the profile
		UpdateVisibleNotations();

		InMainGamePlay = true;

		if(!MiniGameMain.GameplayGame)
			DummyMenuPage.Show();
		SetPracticeMode(args.StartInPracticeMode || args.ImportPreviewMode);

		if(args.StartInMasteryMode){
			ToggleMasteryMode();
		}

		if (!MiniGameMain.GameplayGame)
		{
			SongTimeLineUI.Show(LoadedExerciseData, LanleTor.ExerciseSong.Instance.GetWelEvaluator(), ExerciseSong.Instance.PlaybackRange, args, ExerciseAudioTrack.Instance);
			Play();
		}
		else if (MiniGameMain.GameplayGame)
		{
			if(OnBeginningOfPart_MiniGame != null) 
			{
				OnBeginningOfPart_MiniGame();
			}

			SongTimeLineUI.Hide();
		}

		if (MenuPage<SongTimeLineUI>.Instance != null) {
			// The timeline slider is hidden only in the post-onboarding song.
			if (OnboardingSongController.IsInPostOnboardingSong()) {
				MenuPage<SongTimeLineUI>.Instance.Slider.gameObject.SetActive(false);
			} else {
				MenuPage<SongTimeLineUI>.Instance.Slider.gameObject.SetActive(true);
			}
		}

		evaluationState.MainGameplayEvaluator.OnNext(LanleTor.ExerciseSong.Instance.GetWelEvaluator());
	}

	private void UpdateVisibleNotations() {
		// Sheet music is shown for the Staff and TabAndStaff notation modes and hidden for all
		// others.
		ShowSheetMusic(notationState.CurrentVisibleNotations == ProfileSettings.NotationMode.Staff || notationState.CurrentVisibleNotations == ProfileSettings.NotationMode.TabAndStaff);
	}
	private void SetEvaluatorForCurrentSyllabusInstrument() {
		EvaluatorSynthSignalInitStateMachine.ChangeSynthesisInstrumentClassificationAndRebootPlaybackIfNeeded(LanleTor.ExerciseSong.Instance.GetWelEvaluator(), ProfileManager.CurrentInstrument);
	}

	/// <summary>
	/// A child container binds the audio track as IPlaybackTrack for the renderer. Piano keys
	/// appear only with visible notation, a piano profile and no mini-game menu. The fretboard also
	/// needs ShowingFretboard.
	/// </summary>
	private void ShowSheetMusic(bool visible) {

		var subContainer = new DiContainer( container );
		subContainer.BindInstance<IPlaybackTrack>( ExerciseAudioTrack.Instance ).AsSingle();
		SheetMusicStaffRenderer.ShowSheetMusic( visible, subContainer );

		SheetMusicStaffRenderer.IsNoteDurationVisualisationEnabledOnTask = LaunchArgs.Latest.NoteDurationVisualisationEnabled;

		if (visible && ProfileManager.CurrentInstrument == Instrument.Piano && !MiniGameMenus.IsPresentMenu)
		{
			PianoKeysMenuPage.Show();
		}
		else
		{
			PianoKeysMenuPage.Hide();
		}

		Fretboard.Show(visible && notationState.ShowingFretboard, ProfileManager.CurrentInstrument);
	}

	public static void UnloadExerciseAudioTrack() {
		var track = ExerciseAudioTrack.Instance;
		track.SetAudioSource(null);
	}

	/// <summary>
	/// The teardown runs as soon as this is called; only hiding the scenes waits for subscription.
	/// YouTube tracks also release the launch args' song data and cache the loader. Song data is
	/// cleared last, just before the scenes are hidden.
	/// </summary>
	public IObservable<Unit> ExitMainGameplay() {

		// Clean up handlers and various references
		Disposable.SafeDispose(ref recordingHandle);
		Disposable.SafeDispose(ref ytGuiPositioner);
		evaluationState.MainGameplayEvaluator.OnNext(null);
		LanleTor.ExerciseSong.Instance.GetWelEvaluator().PauseEvaluation = false;
		Disposable.SafeDispose(ref midiConnection);

		ScoringHandler.Instance.StopListeningToEvaluation();

		ChordNotifierUI.Hide();

		// Clean all possible structures that hold references to the current sound.
		// Especially important for iPads since they fail with the memory.
		UnloadExerciseAudioTrack();

		// YouTube tracks are special, so they need to be released separately
		if(loadedBackingTrack != null && loadedBackingTrack.Target is YouTubeBackingTrack)
		{			
			Disposable.SafeDispose(ref loadedBackingTrack);
			Disposable.SafeDispose(ref LaunchArgs.Latest.LoadedSongData);
			var audioTrack = ExerciseAudioTrack.Instance;
			if (audioTrack != null) {
				audioTrack.ClearAllAudioData();
			}
			YouTubeLoaderManager.CacheLoaderForReuse();
		}

		SongTimeLineUI.Hide();

		if (!MiniGameMain.GameplayGame)
		{
			PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
		}
		Lyrics2DMenuPage.Hide();
		MainGamePlayScoreUI.Hide();
		PauseMenuPage.Hide();
		PracticeModeControlsUI.Hide();
		PauseMenuTrigger.Hide();
		SongEditorControls.Hide();
		MasteryModeUI.Hide();

		InMainGamePlay = false;
		InImportPreviewMode = false;
		LoadedStaffIndex = null;
		// InMainGamePlay is already false here, so leaving practice mode does not reset the staff
		// or restart the song.
		SetPracticeMode(value: false, showMenus: false);
		Stop();

		ScoringHandler.Instance.StopTrackingPracticeModeStatistics(LanleTor.ExerciseAudioTrack.Instance);

		if(OnExitMainGameplay != null) 
		{
			OnExitMainGameplay();
		}

		// Cleanup and hide Notation
		SheetMusicStaffRenderer.DestroySheetMusicStaff();
		PianoKeysMenuPage.Hide();
		Fretboard.Show(false, Instrument.None);

		// When the gameplay view is closed also the song data should be cleared to allow
		// clean reloading of another song that COULD HAVE the same song ID than that one time.
		ClearSongData();
		return HideAllScenes();
	}

	/// <summary>
	/// Does nothing when no YouTube positioner exists.
	/// </summary>
	public void ShowVideoIfPresent(bool visible) {
		if (ytGuiPositioner != null) {
			ytGuiPositioner.Show(visible);
		}
	}

	void FireSongDataEvents() {
		if (OnExerciseDataLoaded != null) {
			OnExerciseDataLoaded(SongData, LoadedExerciseData);
		}
	}

	/// <summary>
	/// Only in practice mode with two or more parts. It finds the part nearest to position plus 3 s
	/// and seeks 2 s before the start of the part n ids away. At 30 s it looks at 33 s; if the
	/// nearest part is 3, n = 1 picks part 4. If part 4 starts at 40 s, the seek goes to 38 s,
	/// clamped to zero. A missing neighbour id does nothing.
	/// </summary>
	void SkipParts(int n, ExerciseAudioTrack track) {
		if (!InPracticeMode) {
			return;
		}
		if (LoadedExerciseData == null) {
			return;
		}
		if (track == null) {
			return;
		}
		if (LoadedExerciseData.PartsInfo.Count < 2) {
			// No sense skipping anywhere, this is a one-part exercise
			return;
		}

		var tailTime = TimeSpan.FromSeconds(2.0);
		var timeToFindNearestPart = track.CurrentPlaybackPosition + tailTime + TimeSpan.FromSeconds(1);
		var nearest = LoadedExerciseData.NearestPartTo(timeToFindNearestPart);
		if (nearest == null) {
			return;
		}
		var newPart = LoadedExerciseData.PartInfoById(nearest.PartId + n);
		if (newPart != null) {
			var start = (newPart.Range.Start - tailTime).ClampToPositive();
			track.SeekPlaybackPosition(start, true, true);
		}
	}

	/// <summary>
	/// True when the loaded part count equals the song's total part count; both SongData and
	/// LoadedExerciseData must be loaded.
	/// </summary>
	public bool PlayingFullSong {
		get {
			int totalParts = SongData.AuxData.PartCount;
			int partCount = LoadedExerciseData.PartsInfo.Count;
			return totalParts == partCount;
		}
	}
}
