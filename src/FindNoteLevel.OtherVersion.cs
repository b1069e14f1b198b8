using System;
using System.Collections;
using Midi.Structures;
using UnityEngine;
using Zenject;

/***
 * This component is the game manager
 * 
 * WARNING: A dependency on transform.position for the effects is
 * created here, so if the canvas is moved on screen it changes point of
 * origin for the wave effects
 */
public class FindNoteLevel : MonoBehaviour
{
	// In seconds...
	private const float StepAnimationSpeed = 2.0f;
	private const float WaitTimeBetweenSteps = 1.0f;
	private const float PlayerPlayDuration = 0.7f;
	private const float AnswerPlayDuration = 1.0f;

	// This is to give time to the player to answer since it would 
	// be unfair if the countdown finishes on 0 before they drop the note
	private const float ExtraTimeForPause = 0.25f;
	private const float ExtraTimeForMistake = 0.25f;

	// After you find how many notes, the speaker animation
	// and timer will start
	private const int NotesBeforeTimerStartsDuringTutorial = 3;

	private FindNoteLevelData gameData;

	public string LevelName = string.Empty;
	public CanvasGroup CanvasGroup;
	public GameObject PlayButton;
	public FindNoteSpeaker Speaker;
	public FindNoteString NoteString;
	public FindNoteScaleNameBanner ScaleNameBanner;
	public RectTransform EffectContainer;
	public FindNoteStatistics Statistics;
	public FindNoteProgress ProgressBar;
	public GlowWaveEffect NoteEffectPrefab;
	public int NotesFound { get; private set; }

	public bool IsTutorialMode
	{
		get
		{
			// This getter has a side effect: once three notes are found it stores false in the
			// profile, so tutorial mode never returns for this player.
			var tutorialMode = ProfileManager.IsFirstTimePlayFindNoteMinigame;

			// If it is, the scale is a _then_, so we must count
			// the notes played as per the tutorial indication and not
			// the amount of steps it has
			if (tutorialMode && NotesBeforeTimerStartsDuringTutorial <= NotesFound) {
				tutorialMode = false;
				ProfileManager.IsFirstTimePlayFindNoteMinigame = tutorialMode;
			}

			return tutorialMode;
		}
	}

	/// <summary>
	/// Counts the thresholds reached, e.g. NotesPerStar [2, 3] gives 1 star at 2 notes and 2 stars
	/// at 3 or more.
	/// </summary>
	public int StarCount {
		get {
			var starCount = 0;
			foreach (var note in gameData.NotesPerStar) {
				if (note <= NotesFound)
					starCount++;
			}
			return starCount;
		}
	}

	public int TotalNotesNeeded { get { return gameData.ExersizeCount; } }

	/// <summary>
	/// Only a starting value. If it is not in Notes, the first pick may land on any index.
	/// </summary>
	public int TargetPitch = 64;

	private ObjectPool<GlowWaveEffect> notePlayEffectPool;
	private System.Collections.Generic.List<GlowWaveEffect> playingEffects;

	public enum GameEvent {
		Initialized,
		ScalePreviewDone,
		PlayButtonPressed,
		NoteGenerated,
		PlayerSelectedNote,
		PlayerFoundNote,
		PlayerFoundWrongNote,
		PlayerFoundAllNotes,
		PausePressed,
		ExersizeComplete
	}

	public enum GameState {
		Invalid = -1,
		Initializing,
		ScalePreview,
		WaitingForPlay,
		GeneratingNote,
		FindingNote,
		Paused,
		Rating,
		Success
	}

	public StateMachine<GameState, GameEvent> GameFSM;
	private IEnumerator levelAnimationRoutine;
	private bool countdownOver;
	private ISynth synth;
	private int lastPitchPicked;
	private int attempts;
	private Action onFinishedCallback;
	private bool dragTutorialShown;

	public bool ShowOctaveNumber;

	/// <summary>
	/// The pattern here is similar and not similar to the main menu page controller.
	/// The elements here are initialized synchronously, ie they are all prepared to
	/// either start their entrance or appear instantly.  On the other hand, the
	/// animations that happen afterwards are asynchronous since they don't need to be
	/// done in a precise order like with the MainMenuPage
	/// </summary>
	/// <param name="levelData">Level data.</param>
	/// <param name="onFinishedCallback">Action to call when the level is done.</param>
	public void Initialize(
		FindNoteLevelData levelData,
		Action onFinishedCallback
	)
	{
		gameData = levelData;
		LevelName = levelData.Title;
		this.onFinishedCallback = onFinishedCallback;

		// Prepare the initial state of all the components
		GameFSM = new StateMachine<GameState, GameEvent>();

		// Events that have no transition from the current state are not part of this table, e.g.
		// choosing a note while Paused has no listed route.
		GameFSM.AddState(GameState.Initializing, null, null, true);
		GameFSM.AddState(GameState.ScalePreview, OnScalePreview, null, false);
		GameFSM.AddState(GameState.WaitingForPlay, OnWaitingForPlayState, OnExitingWaitingForPlayState, false);
		GameFSM.AddState(GameState.GeneratingNote, OnGeneratingNoteState, null, false);
		GameFSM.AddState(GameState.FindingNote, OnFindingNoteState, null, false);
		GameFSM.AddState(GameState.Paused, OnPausedState, OnExitingPausedState, false);
		GameFSM.AddState(GameState.Rating, OnRatingState, null, false);
		GameFSM.AddState(GameState.Success, OnSuccessState, null, false);

		GameFSM.AddTransition(GameState.Initializing, GameEvent.Initialized, GameState.ScalePreview);
		GameFSM.AddTransition(GameState.ScalePreview, GameEvent.ScalePreviewDone, GameState.WaitingForPlay);
		GameFSM.AddTransition(GameState.WaitingForPlay, GameEvent.PlayButtonPressed, GameState.GeneratingNote);
		GameFSM.AddTransition(GameState.GeneratingNote, GameEvent.NoteGenerated, GameState.FindingNote);
		GameFSM.AddTransition(GameState.FindingNote, GameEvent.PausePressed, GameState.Paused);
		GameFSM.AddTransition(GameState.Paused, GameEvent.PlayButtonPressed, GameState.FindingNote);
		GameFSM.AddTransition(GameState.FindingNote, GameEvent.PlayerSelectedNote, GameState.Rating);
		GameFSM.AddTransition(GameState.Rating, GameEvent.PlayerFoundWrongNote, GameState.FindingNote);
		GameFSM.AddTransition(GameState.Rating, GameEvent.PlayerFoundNote, GameState.GeneratingNote);
		GameFSM.AddTransition(GameState.Rating, GameEvent.PlayerFoundAllNotes, GameState.Success);

		// Configure everything here, since it doesn't happen
		// sequentially.  This will put everything in motion at the same time
		InitializeLevel();

		GameFSM.DoTransition(GameEvent.Initialized);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		// Start fully transparent so the fade-in does not flash at full opacity first.
		CanvasGroup.alpha = 0;

		// Stop any running fade so a show and a hide never drive alpha at the same time.
		if (levelAnimationRoutine != null)
			StopCoroutine(levelAnimationRoutine);

		levelAnimationRoutine = ShowLevelAnimationRoutine();

		StartCoroutine(levelAnimationRoutine);
	}

	public void Hide()
	{
		// Coroutines cannot start on an inactive object, so an already hidden level is left alone.
		if (gameObject.activeSelf == true) {
			CanvasGroup.alpha = 1;

			if (levelAnimationRoutine != null)
				StopCoroutine(levelAnimationRoutine);

			levelAnimationRoutine = HideLevelAnimationRoutine();

			StartCoroutine(levelAnimationRoutine);
		}
	}

	void OnDestroy()
	{
		if (synth != null) {
			// The synth is created lazily and owned here, so it is released with the level.
			synth.Dispose();
			synth = null;
		}
	}

	void InitializeLevel()
	{
		Speaker.Initialize(this, gameData.TimeToAnswer);
		Speaker.gameObject.SetActive(false);

		NoteString.Initialize(this, gameData.Notes, false, ScalePreviewDone);
		ProgressBar.Initialize(this, gameData.NotesPerStar);
		notePlayEffectPool = new ObjectPool<GlowWaveEffect>(CreateNotePlayEffect, 0, 0);
		playingEffects = new System.Collections.Generic.List<GlowWaveEffect>();
		NotesFound = 0;
		lastPitchPicked = 0;
		attempts = 0;
	}

	#region States
	void OnScalePreview()
	{
		ScaleNameBanner.Initialize(gameData.Title);
		ScaleNameBanner.ShowBanner();
		NoteString.PlayScalePreview();
	}

	void OnWaitingForPlayState()
	{
		Speaker.gameObject.SetActive(true);
		PlayButton.SetActive(true);
	}

	void OnExitingWaitingForPlayState()
	{
		PlayButton.SetActive(false);
	}

	void OnExitingPausedState()
	{
		PlayButton.SetActive(false);

		// Reading IsTutorialMode here may also end the tutorial if enough notes were found.
		if (IsTutorialMode == false) {
			// Resume the countdown if it is not the tutorial
			Speaker.PauseCountDown(false, 0);
		}

		Speaker.StartPlayAnimation();
		PlayMidiNote(
			TargetPitch,
			Speaker.transform.position,
			Speaker.BGImage.color,
			AnswerPlayDuration,
			1,
			true
		);
	}

	void OnGeneratingNoteState()
	{
		// FindIndex gives -1 when TargetPitch is not in Notes, so any index then ends the loop.
		var oldTargetIndex = gameData.Notes.FindIndex(val => val == TargetPitch);
		var newTargetIndex = oldTargetIndex;
		// Repeats until the index differs, so the same note is never asked twice in a row.
		// Random.Range with ints excludes the upper bound.
		while (newTargetIndex == oldTargetIndex) {
			// 0 .. index - 1
			newTargetIndex = UnityEngine.Random.Range(0, gameData.Notes.Count);
		}
		TargetPitch = gameData.Notes[newTargetIndex];

		PlayMidiNote(
			TargetPitch,
			Speaker.transform.position,
			Speaker.BGImage.color,
			AnswerPlayDuration,
			1,
			true
		);
		Speaker.StartPlayAnimation();
		Statistics.ShowStats(!IsTutorialMode && 0 < NotesFound);

		if (IsTutorialMode == false) {
			Speaker.StartCountdown();
		}

		// Reset per note: attempts decides Perfect against Correct, and countdownOver decides
		// Late.
		countdownOver = false;
		attempts = 0;
		GameFSM.DoTransition(GameEvent.NoteGenerated);
	}

	public void CountdownOver()
	{
		countdownOver = true;
	}

	void ScalePreviewDone()
	{
		ScaleNameBanner.HideBanner();
		GameFSM.DoTransition(GameEvent.ScalePreviewDone);
	}

	void OnFindingNoteState()
	{
		if (dragTutorialShown == false) {
			NoteString.ShowHint(FindNoteStringHint.HintType.Tutorial);
			dragTutorialShown = true;
		}
	}

	void OnPausedState()
	{
		PlayButton.SetActive(true);

		if (IsTutorialMode == false) {
			// A brief delay to account for the reaction time of the player
			Speaker.PauseCountDown(true, ExtraTimeForPause);
		}
	}

	public void OnRatingState()
	{
		if (lastPitchPicked == TargetPitch) {
			AddNoteFound();
			// Checked after counting this note, e.g. with ExersizeCount 3 the third correct note
			// finishes the exercise.
			var exersizeFinished = NotesFound >= TotalNotesNeeded;

			// A late answer still counts as found. Only the rating and the hint differ.
			if (countdownOver) {
				// If the player dragged and released but the countdown was at 0
				Statistics.AddValue(FindNoteStatistics.AnswerType.Late);
				NoteString.ShowHint(FindNoteStringHint.HintType.Late);
			} else if (1 > attempts) {
				// As long as the countdown is not over, you had time to decide
				// and so it was a "perfect" hit, including that the selection
				// was done on the first attempt
				Statistics.AddValue(FindNoteStatistics.AnswerType.Perfect);
				NoteString.ShowHint(FindNoteStringHint.HintType.Perfect);
			} else {
				// If it wasn't the first attempt and the countdown
				// isn't over, simply "correct"
				Statistics.AddValue(FindNoteStatistics.AnswerType.Correct);
				NoteString.ShowHint(FindNoteStringHint.HintType.Nice);
			}

			if (exersizeFinished) {
				AudioEngine.Instance.FindEffect(AudioEngineExtensions.SoundEffectName.VoiceOver_Great).Play(ProfileManager.SoundEffectVolume, false, false);
			} else {
				AudioEngine.Instance.FindEffect(AudioEngineExtensions.SoundEffectName.GenericSuccess).Play(ProfileManager.SoundEffectVolume, false, false);
			}

			if (exersizeFinished) {
				this.Delayed(AnswerPlayDuration, () => GameFSM.DoTransition(GameEvent.PlayerFoundAllNotes));
			} else {
				this.Delayed(AnswerPlayDuration, () => GameFSM.DoTransition(GameEvent.PlayerFoundNote));
			}

			// Freeze the timer while the delayed transition to the next note is pending.
			if (IsTutorialMode == false) {
				Speaker.PauseCountDown(true, 0);
			}
		} else {
			Statistics.AddValue(FindNoteStatistics.AnswerType.Wrong);
			attempts++;

			if (IsTutorialMode == false) {
				// If the player finds the wrong note, the timer is paused 
				// until it resumes at the end of the rating state
				Speaker.PauseCountDown(true, ExtraTimeForMistake);
			}

			// Order matters: back to FindingNote at 0.15 s, replay the target at 0.25 s, then the
			// hint and the resumed timer at 0.3 s.
			this.Delayed(0.15f, () => GameFSM.DoTransition(GameEvent.PlayerFoundWrongNote));
			this.Delayed(0.25f, () => {
				PlayMidiNote(
					TargetPitch,
					Speaker.transform.position,
					Speaker.BGImage.color,
					AnswerPlayDuration,
					1,
					true
				);
				Speaker.StartPlayAnimation();
			});
			this.Delayed(0.3f, () => {
				// Hint direction compares MIDI numbers: a pick above the target asks for lower.
				if (lastPitchPicked > TargetPitch) {
					NoteString.ShowHint(FindNoteStringHint.HintType.Lower);
				} else {
					NoteString.ShowHint(FindNoteStringHint.HintType.Higher);
				}

				if (IsTutorialMode == false) {
					Speaker.PauseCountDown(false, 0);
				}
			});
		}
	}

	void OnSuccessState()
	{
		if (onFinishedCallback != null) {
			// Waits the same time as the last answer sound before reporting the result.
			this.Delayed(AnswerPlayDuration, () => { onFinishedCallback(); });
		}
	}
	#endregion

	#region Wave effect
	
	/// <summary>
	/// Factory for the pool. New effects are parented to EffectContainer.
	/// </summary>
	GlowWaveEffect CreateNotePlayEffect() {
		var newEffect = ObjectInstantiator.InstantiateAndPrepare(
										EffectContainer,
										NoteEffectPrefab
									);

		return newEffect;
	}


	/// <summary>
	/// Passed to each effect as its completion callback, so finished effects go back to the pool.
	/// </summary>
	public void ReturnWaveEffect(GlowWaveEffect effect)
	{
		effect.Stop();
		playingEffects.Remove(effect);
		notePlayEffectPool.Return(effect);
	}
	#endregion
	
	IEnumerator ShowLevelAnimationRoutine()
	{
		var canvas = GetComponent<CanvasGroup>();
		var progress = 0.0F;
		while (progress < 1.0f) {
			// With StepAnimationSpeed 2 the fade takes about half a second.
			progress += (Time.smoothDeltaTime * StepAnimationSpeed);
			progress = Mathf.Clamp(progress, 0, 1);
			canvas.alpha = progress;
			yield return null;
		}
	}

	IEnumerator HideLevelAnimationRoutine()
	{
		var canvas = GetComponent<CanvasGroup>();
		var progress = 0.0F;

		while (progress < 1.0f) {
			progress += (Time.smoothDeltaTime * StepAnimationSpeed);
			progress = Mathf.Clamp(progress, 0, 1);
			canvas.alpha = 1.0f - progress;
			yield return null;
		}

		gameObject.SetActive(false);
	}

	#region Sound
	/// <summary>
	/// The instrument is read only when the synth is first created. Later profile changes are not
	/// picked up while this synth exists.
	/// </summary>
	private void InitializeSynth() {
		if (synth == null) {
			switch (ProfileManager.CurrentInstrument) {
				case Instrument.Piano:
					synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticGrandPiano, 6);
					break;
				case Instrument.DigitalPiano:
					synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Electric_Grand_Piano, 6);
					break;
				case Instrument.Xylophone:
					synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Xylophone, 6);
					break;
				default:
					synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticGuitarSteel, 6);
					break;
			}
		}
	}
	#endregion
	
	#region Interactive events
	void AddNoteFound() {
		NotesFound++;
		// The bar becomes visible with the first found note.
		ProgressBar.Show(1 <= NotesFound);
		ProgressBar.AddNoteFound();
	}

	public void PlayMidiNote(int note, Vector3 position, Color color, float duration = 1, float amplitude = 1, bool showWaveEffect = false)
	{
		if (synth == null) {
			InitializeSynth();
		}

		// The wave effect is shown only when a synth exists, so sound and effect stay paired.
		if (synth != null) {
			synth.PlayMidiNote(
				  note,
				  TimeSpan.Zero,
				  TimeSpan.FromSeconds(duration),
				  amplitude
			  );

			if (showWaveEffect == true) {
				GetWaveEffect().Initialize(
					ReturnWaveEffect,
					position,
					color
				);
			}
		}
	}

	public GlowWaveEffect GetWaveEffect() {
		var effect = notePlayEffectPool.Get();
		playingEffects.Add(effect);
		return effect;
	}

	public void SpeakerClicked()
	{
		PlayMidiNote(
			TargetPitch,
			Speaker.transform.position,
			Speaker.BGImage.color,
			PlayerPlayDuration,
			1,
			true
		);
		Speaker.StartPlayAnimation();
	}

	public void PitchChanged(int note, Vector3 pointerDownLocation)
	{
		PlayMidiNote(note, pointerDownLocation, Speaker.BGImage.color, PlayerPlayDuration);
	}

	public void PlayButtonClicked()
	{
		GameFSM.DoTransition(GameEvent.PlayButtonPressed);
	}

	public void NoteChosen(int note)
	{
		lastPitchPicked = note;
		GameFSM.DoTransition(GameEvent.PlayerSelectedNote);
	}

	public void ResetAllComponents()
	{
		NoteString.Reset();
		Speaker.Reset();
	}
	#endregion
}
