/*
 * Runs one note-finding level as a state machine. It plays a scale preview, waits for the play
 * button, then loops: it picks a random target pitch, plays it and rates each note the player
 * chooses until enough notes are found. UI handlers such as PlayButtonClicked, NoteChosen and
 * SpeakerClicked fire actions into GameFSM, and the state-entry handlers then drive the speaker,
 * note string, statistics and progress bar. Follow-up steps are scheduled as delayed coroutines,
 * so some transitions happen a fraction of a second after the event that caused them. Sound comes
 * from a synth built on first use, and each audible answer takes a glow effect from a pool and
 * hands it a callback that puts it back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This component is in charge of logic and game events for an entire level.
/// </summary>
public class FindNoteLevel : MonoBehaviour
{
	/// <summary>
	/// Game phases. Rating is entered after every pick and is left through one of three outcome
	/// actions registered in Initialize.
	/// </summary>
	public enum CurrentState
	{
		Initializing = 0,
		ScalePreview = 1,
		WaitingForPlay = 2,
		GeneratingNote = 3,
		FindingNote = 4,
		Paused = 5,
		Rating = 6,
		Success = 7,
		
		Invalid = -1,
	}
	
	/// <summary>
	/// Events passed to GameFSM.DoTransition. The current state and the action together select the
	/// next state from the table built in Initialize.
	/// </summary>
	public enum Action
	{
		Initialized,
		ScalePreviewDone,
		PlayButtonPressed,
		NoteGenerated,
		PlayerSelectedNote,
		PlayerFoundNote,
		PlayerFoundWrongNote,
		PlayerFoundAllNotes,
		PausePressed,
		ExersizeComplete,
	}
	
	// ------------------------------------------
	
	private const float StepAnimationSpeed = 2.0f;
	private const float WaitTimeBetweenSteps = 1.0f;
	/// <summary>
	/// Seconds a note sounds when the player taps the speaker or drags to a pitch. Notes the level
	/// plays itself use AnswerPlayDuration instead.
	/// </summary>
	private const float PlayerPlayDuration = 0.7f;
	private const float AnswerPlayDuration = 1.0f;
	private const float ExtraTimeForPause = 0.25f;
	private const float ExtraTimeForMistake = 0.25f;
	/// <summary>
	/// Count of found notes after which IsTutorialMode switches off and the countdown calls start
	/// running.
	/// </summary>
	private const int NotesBeforeTimerStartsDuringTutorial = 3;
	
	// ------------------------------------------
	
	// Tutorial Level data
	private FindNoteLevelData gameData;
	
	// ---------------
	// Components
	
	public CanvasGroup CanvasGroup;
	public GameObject PlayButton;
	
	public FindNoteSpeaker Speaker;
	public FindNoteString NoteString;
	public FindNoteScaleNameBanner ScaleNameBanner;
	
	public RectTransform EffectContainer;
	public FindNoteStatistics Statistics;
	public FindNoteProgress ProgressBar;
	
	// ---------------
	// Prefabs
	
	public GlowWaveEffect NoteEffectPrefab;
	
	// ---------------
	// Logic
	
	public FiniteStateMachine<CurrentState, Action> GameFSM;
	
	/// <summary>
	/// Recycles glow effects: new ones come from CreateNotePlayEffect, and used ones come back
	/// through ReturnWaveEffect.
	/// </summary>
	private Pool<GlowWaveEffect> notePlayEffectPool;
	
	/// <summary>
	/// Effects currently handed out by GetWaveEffect; ReturnWaveEffect removes them again.
	/// </summary>
	private List<GlowWaveEffect> playingEffects;
	
	/// <summary>
	/// Set through CountdownOver when the speaker's timer runs out, and cleared for each new note.
	/// A correct pick made while it is true is rated Late.
	/// </summary>
	private bool countdownOver;
	
	// ---------------
	
	public bool ShowOctaveNumber;
	public string LevelName = string.Empty;
	public int TargetPitch = 64;
	public int NotesFound { get; private set; }
	
	/// <summary>
	/// True only while the first-play setting is set. Once NotesFound reaches
	/// NotesBeforeTimerStartsDuringTutorial, the getter clears that setting, so merely reading the
	/// property ends tutorial mode for good. While it is true, every countdown start, pause and
	/// resume is skipped.
	/// </summary>
	public bool IsTutorialMode
	{
		get
		{
			bool inTutorial = PrivarenSettings.IsFirstTimePlayFindNoteMinigame;
			if ( inTutorial && NotesBeforeTimerStartsDuringTutorial <= NotesFound )
			{
				inTutorial = false;
				PrivarenSettings.IsFirstTimePlayFindNoteMinigame = false;
			}
			
			return inTutorial;
		}
	}
	
	/// <summary>
	/// Counts the star thresholds already reached. For example, NotesPerStar {5, 10, 15} with
	/// NotesFound 10 gives 2 stars.
	/// </summary>
	public int StarCount
	{
		get
		{
			int stars = 0;
			foreach ( int noteNumberForStar in this.gameData.NotesPerStar )
			{
				if ( noteNumberForStar <= this.NotesFound )
				{
					stars++;
				}
			}
			
			return stars;
		}
	}
	
	public int TotalNotesNeeded
	{
		get
		{
			return this.gameData.ExersizeCount;
		}
	}
	
	/// <summary>
	/// Stores the data and callback, then builds the states and transitions. InitializeLevel has to
	/// run before the Initialized action, because entering ScalePreview plays the scale through
	/// NoteString, and InitializeLevel is what sets up NoteString with ScalePreviewDone as its
	/// completion callback.
	/// </summary>
	public void Initialize( FindNoteLevelData data, System.Action callback )
	{
		this.gameData = data;
		this.LevelName = data.Title;
		this.onFinishedCallback = callback;
		
		// States.
		this.GameFSM = new FiniteStateMachine<CurrentState, Action>();
		// Initializing has no enter or exit handler; the last line of this method leaves it at
		// once by firing Initialized.
		this.GameFSM.AddState( CurrentState.Initializing, null, null, true );
		this.GameFSM.AddState( CurrentState.ScalePreview, this.OnScalePreview, null );
		this.GameFSM.AddState( CurrentState.WaitingForPlay, this.OnWaitingForPlayState, this.OnExitingWaitingForPlayState );
		this.GameFSM.AddState( CurrentState.GeneratingNote, this.OnGeneratingNoteState, null );
		this.GameFSM.AddState( CurrentState.FindingNote, this.OnFindingNoteState, null );
		this.GameFSM.AddState( CurrentState.Paused, this.OnPausedState, this.OnExitingPausedState );
		this.GameFSM.AddState( CurrentState.Rating, this.OnRatingState, null );
		this.GameFSM.AddState( CurrentState.Success, this.OnSuccessState, null );
		
		// Transitions
		this.GameFSM.AddTransition( CurrentState.Initializing, Action.Initialized, CurrentState.ScalePreview );
		this.GameFSM.AddTransition( CurrentState.ScalePreview, Action.ScalePreviewDone, CurrentState.WaitingForPlay );
		this.GameFSM.AddTransition( CurrentState.WaitingForPlay, Action.PlayButtonPressed, CurrentState.GeneratingNote );
		this.GameFSM.AddTransition( CurrentState.GeneratingNote, Action.NoteGenerated, CurrentState.FindingNote );
		this.GameFSM.AddTransition( CurrentState.FindingNote, Action.PausePressed, CurrentState.Paused );
		this.GameFSM.AddTransition( CurrentState.Paused, Action.PlayButtonPressed, CurrentState.FindingNote );
		// Each pick moves to Rating, and OnRatingState later chooses one of the three exits below
		// after a delay.
		this.GameFSM.AddTransition( CurrentState.FindingNote, Action.PlayerSelectedNote, CurrentState.Rating );
		this.GameFSM.AddTransition( CurrentState.Rating, Action.PlayerFoundWrongNote, CurrentState.FindingNote );
		this.GameFSM.AddTransition( CurrentState.Rating, Action.PlayerFoundNote, CurrentState.GeneratingNote );
		this.GameFSM.AddTransition( CurrentState.Rating, Action.PlayerFoundAllNotes, CurrentState.Success );
		
		this.InitializeLevel();
		this.GameFSM.DoTransition( Action.Initialized );
	}
	
	/// <summary>
	/// Activates the object and fades it in from alpha 0. Any running fade is stopped first so that
	/// Show and Hide never drive the alpha at the same time.
	/// </summary>
	public void Show()
	{
		this.gameObject.SetActive( true );
		CanvasGroup.alpha = 0.0f;
		
		if ( levelAnimationRoutine != null )
		{
			this.StopCoroutine( levelAnimationRoutine );
		}
		
		levelAnimationRoutine = this.ShowLevelAnimationRoutine();
		this.StartCoroutine( levelAnimationRoutine );
	}
	
	/// <summary>
	/// Does nothing when the object is already inactive. Otherwise it fades from alpha 1 to 0, and
	/// the routine deactivates the object when the fade ends.
	/// </summary>
	public void Hide()
	{
		if ( this.gameObject.activeSelf )
		{
			CanvasGroup.alpha = 1.0f;
			
			if ( levelAnimationRoutine != null )
			{
				this.StopCoroutine( levelAnimationRoutine );
			}
			
			levelAnimationRoutine = this.HideLevelAnimationRoutine();
			this.StartCoroutine( levelAnimationRoutine );
		}
	}
	
	void OnDestroy()
	{
		// Frees the synth that PlayMidiNote created on first use; setting the field to null stops
		// this block from disposing it a second time.
		if ( this.synth != null )
		{
			this.synth.Dispose();
			this.synth = null;
		}
	}
	
	public void ResetAllComponents()
	{
		this.NoteString.Reset();
		this.Speaker.Reset();
	}
	
	/// <summary>
	/// Sets up the child components and resets the per-level counters. The speaker stays hidden
	/// until OnWaitingForPlayState shows it.
	/// </summary>
	void InitializeLevel()
	{
		this.Speaker.Initialize( this, this.gameData.TimeToAnswer );
		this.Speaker.gameObject.SetActive( false );
		
		this.NoteString.Initialize( this, this.gameData.Notes, false, this.ScalePreviewDone );
		this.ProgressBar.Initialize( this, this.gameData.NotesPerStar );
		
		this.notePlayEffectPool = new Pool<GlowWaveEffect>( this.CreateNotePlayEffect, 0, 0 );
		
		this.playingEffects = new List<GlowWaveEffect>();
		
		this.NotesFound = 0;
		this.lastPitchPicked = 0;
		this.attempts = 0;
	}
	
	void OnScalePreview()
	{
		this.ScaleNameBanner.Initialize( this.gameData.Title );
		
		this.ScaleNameBanner.ShowBanner();
		// When the preview ends, the note string calls ScalePreviewDone, which hides the banner
		// and moves on to WaitingForPlay.
		this.NoteString.PlayScalePreview();
	}
	
	void OnWaitingForPlayState()
	{
		this.Speaker.gameObject.SetActive( true );
		this.PlayButton.SetActive( true );
	}
	
	void OnExitingWaitingForPlayState()
	{
		this.PlayButton.SetActive( false );
	}
	
	/// <summary>
	/// Leaving the pause hides the play button, resumes the countdown and replays the target so the
	/// player hears it again.
	/// </summary>
	void OnExitingPausedState()
	{
		this.PlayButton.SetActive( false );
		
		if ( !this.IsTutorialMode )
		{
			this.Speaker.PauseCountDown( false );
		}
		
		this.Speaker.StartPlayAnimation();
		this.PlayMidiNote( this.TargetPitch, this.Speaker.transform.position, this.Speaker.BGImage.color, AnswerPlayDuration, 1.0f, true );
	}
	
	void OnGeneratingNoteState()
	{
		// Get a new random target pitch but avoid repeating the previous one.
		int previousIndex = this.gameData.Notes.FindIndex( ( int value ) => { return value == TargetPitch; } );
		int currentIndex = previousIndex;
		while ( currentIndex == previousIndex )
		{
			currentIndex = UnityEngine.Random.Range(0, this.gameData.Notes.Count);
		}
		
		this.TargetPitch = this.gameData.Notes[ currentIndex ];
		
		this.PlayMidiNote( this.TargetPitch, this.Speaker.transform.position, this.Speaker.BGImage.color, AnswerPlayDuration, 1.0f, true );
		this.Speaker.StartPlayAnimation();
		
		// Statistics appear only outside the tutorial and after at least one note has been found.
		this.Statistics.ShowStats( !this.IsTutorialMode && NotesFound > 0 );
	
		if ( !this.IsTutorialMode )
		{
			this.Speaker.StartCountdown();
		}
		
		// These per-note flags are reset before leaving the state, so every new target starts on
		// time with no wrong attempts. The transition fires straight away, so GeneratingNote never
		// waits for input.
		this.countdownOver = false;
		this.attempts = 0;
		this.GameFSM.DoTransition( Action.NoteGenerated );
	}
	
	public void CountdownOver()
	{
		this.countdownOver = true;
	}
	
	void ScalePreviewDone()
	{
		this.ScaleNameBanner.HideBanner();
		this.GameFSM.DoTransition( Action.ScalePreviewDone );
	}
	
	void OnFindingNoteState()
	{
		// The flag is not reset in InitializeLevel, so the drag hint shows only the first time
		// this component enters FindingNote.
		if ( !this.dragTutorialShown )
		{
			this.NoteString.ShowHint( FindNoteStringHint.HintType.Tutorial );
			this.dragTutorialShown = true;
		}
	}

	void OnPausedState()
	{
		this.PlayButton.SetActive( true );
		
		if ( !this.IsTutorialMode )
		{
			// Pausing also passes a time offset to the speaker's countdown, as a wrong pick does.
			this.Speaker.PauseCountDown( true, elapsedTimeOffset: 0.25f );
		}
	}
	
	/// <summary>
	/// Pitch set by NoteChosen just before the transition into Rating, which reads it.
	/// </summary>
	private int lastPitchPicked;
	/// <summary>
	/// Wrong picks made for the current target; OnGeneratingNoteState resets it for each new note.
	/// </summary>
	private int attempts;
	/// <summary>
	/// Compares the pick with the target. A correct pick counts the note, records a rating, plays a
	/// sound and moves on after one second. A wrong pick records Wrong, returns to FindingNote and
	/// gives a higher or lower hint.
	/// </summary>
	public void OnRatingState()
	{
		if ( this.lastPitchPicked == TargetPitch )
		{
			bool wholeExersizeComplete = false;
			this.AddNoteFound();
			// Checked right after counting, so the pick that reaches ExersizeCount leads to
			// Success instead of a new note.
			wholeExersizeComplete = this.NotesFound >= TotalNotesNeeded;
			
			// Late takes priority over Perfect: a first-try pick after the timer ran out still
			// counts as Late.
			if ( this.countdownOver )
			{
				this.Statistics.AddValue( FindNoteStatistics.NoteResult.Late );
				this.NoteString.ShowHint( FindNoteStringHint.HintType.Late );
			}
			else if ( this.attempts < 1 )
			{
				this.Statistics.AddValue( FindNoteStatistics.NoteResult.Perfect );
				this.NoteString.ShowHint( FindNoteStringHint.HintType.Perfect );
			}
			else
			{
				this.Statistics.AddValue( FindNoteStatistics.NoteResult.Correct );
				this.NoteString.ShowHint( FindNoteStringHint.HintType.Nice );
			}
			
			if (wholeExersizeComplete)
			{
				AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.VoiceOver_Great).Play(1f, false, false);
			}
			else
			{
				AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.GenericSuccess).Play(1f, false, false);
			}
			
			// The one-second delay lets the hint and the sound play before the next note is
			// generated or the level ends.
			if ( wholeExersizeComplete )
			{
				CoroutineExtensions.SafelyStartDelayedCoroutine( this, 1.0f, () => {
					this.GameFSM.DoTransition(Action.PlayerFoundAllNotes);
				} );
			}
			else
			{
				CoroutineExtensions.SafelyStartDelayedCoroutine( this, 1.0f, () => {
					this.GameFSM.DoTransition(Action.PlayerFoundNote);
				} );
			}
			
			if ( !this.IsTutorialMode )
			{
				this.Speaker.PauseCountDown( true );
			}
		}
		else
		{
			// Counting the attempt here means the next correct pick for this note is rated
			// Correct, not Perfect.
			this.Statistics.AddValue( FindNoteStatistics.NoteResult.Wrong );
			this.attempts++;
			
			if ( !this.IsTutorialMode )
			{
				this.Speaker.PauseCountDown( true, elapsedTimeOffset: 0.25f );
			}
			
			// These steps are staggered: first the state returns to FindingNote at 0.15 s, then
			// the target replays at 0.25 s, then at 0.3 s the hint appears and the countdown
			// resumes.
			CoroutineExtensions.SafelyStartDelayedCoroutine( this, 0.15f, () => {
				this.GameFSM.DoTransition(Action.PlayerFoundWrongNote);
			} );
			
			CoroutineExtensions.SafelyStartDelayedCoroutine( this, 0.25f, () => {
				this.PlayMidiNote( this.TargetPitch, this.Speaker.transform.position, this.Speaker.BGImage.color, AnswerPlayDuration, 1.0f, true );
				this.Speaker.StartPlayAnimation();
			} );
			
			CoroutineExtensions.SafelyStartDelayedCoroutine( this, 0.3f, () => {
				// The hint names the direction to move. Example: picking 67 against target 64
				// shows Lower.
				if ( this.lastPitchPicked > TargetPitch )
				{
					this.NoteString.ShowHint( FindNoteStringHint.HintType.Lower );
				}
				else
				{
					this.NoteString.ShowHint( FindNoteStringHint.HintType.Higher );
				}
				
				if ( !this.IsTutorialMode )
				{
					this.Speaker.PauseCountDown( false, 0.0f );
				}
			} );
		}
	}
	
	private System.Action onFinishedCallback;
	void OnSuccessState()
	{
		// Success waits one second before handing control back, for example to the menu page's
		// LevelFinished.
		if ( this.onFinishedCallback != null )
		{
			CoroutineExtensions.SafelyStartDelayedCoroutine( this, 1.0f, () => {
				this.onFinishedCallback();
			} );
		}
	}
	
	private bool dragTutorialShown;
	
	private GlowWaveEffect CreateNotePlayEffect()
	{
		GlowWaveEffect newNotePlayEffect = InstantiateExtensions.InstantiateAndPrepare(this.EffectContainer, this.NoteEffectPrefab);
		
		return newNotePlayEffect;
	}
	
	public void ReturnWaveEffect( GlowWaveEffect wave )
	{
		wave.Stop();
		this.playingEffects.Remove( wave );
		this.notePlayEffectPool.Return( wave );
	}
	
	private IEnumerator levelAnimationRoutine;
	
	/// <summary>
	/// Raises alpha by StepAnimationSpeed per second of smoothed frame time, so a full fade takes
	/// about half a second. The clamp stops alpha from going past 1 on the last frame.
	/// </summary>
	private IEnumerator ShowLevelAnimationRoutine()
	{
		CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
		float animProgress = 0.0f;
		while ( animProgress < 1.0f )
		{
			animProgress += Time.smoothDeltaTime * FindNoteLevel.StepAnimationSpeed;
			animProgress = Mathf.Clamp( animProgress, 0.0f, 1.0f );
			
			canvasGroup.alpha = animProgress;
			yield return null;
		}
	}
	
	private IEnumerator HideLevelAnimationRoutine()
	{
		CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
		float animProgress = 0.0f;
		while ( animProgress < 1.0f )
		{
			animProgress += Time.smoothDeltaTime * FindNoteLevel.StepAnimationSpeed;
			animProgress = Mathf.Clamp( animProgress, 0.0f, 1.0f );
			
			// Same timing as the fade-in, but run in reverse on alpha.
			canvasGroup.alpha = 1.0f - animProgress;
			yield return null;
		}
		
		this.gameObject.SetActive( false );
	}
	
	private void InitializeSynth()
	{
		// The synth follows the profile's instrument; the default branch covers guitar and any
		// instrument not listed.
		if ( this.synth == null )
		{
			switch ( ProfileManager.CurrentInstrument )
			{
				// Piano
				case Instrument.Piano:
				{
					this.synth = SynthFactory.SynthForInstrument( MidiUtilities.MidiInstrument.AcousticGrandPiano, 6 );
				}
				break;
				
				// Ukulele
				case Instrument.Ukulele:
				{
					this.synth = SynthFactory.SynthForInstrument( MidiUtilities.MidiInstrument.Ukulele, 6 );
				}
				break;
				
				// Bass
				case Instrument.Bass:
				{
					this.synth = SynthFactory.SynthForInstrument( MidiUtilities.MidiInstrument.AcousticBass, 6 );
				}
				break;
				
				// Guitar
				default:
				{
					this.synth = SynthFactory.SynthForInstrument( MidiUtilities.MidiInstrument.AcousticGuitarSteel, 6 );
				}
				break;
			}
		}
	}
	
	private void AddNoteFound()
	{
		this.NotesFound++;
		
		// The progress bar starts hidden in its Initialize and becomes visible from the first
		// found note onward.
		this.ProgressBar.Show( this.NotesFound >= 1 );
		this.ProgressBar.AddNoteFound();
	}
	
	private ISynth synth;
	/// <summary>
	/// Creates the synth on first use. If the synth is still null after that, no note plays and no
	/// effect appears. Otherwise the note starts with no delay and lasts noteDuration seconds.
	/// </summary>
	public void PlayMidiNote( int pitch, Vector3 fromScreenPosition, Color color, float noteDuration = 1.0f, float volume = 1.0f, bool showWaveEffect = false )
	{
		if ( this.synth == null )
		{
			InitializeSynth();
		}
		
		if ( this.synth != null )
		{
			this.synth.PlayMidiNote( pitch, TimeSpan.Zero, TimeSpan.FromSeconds( noteDuration ), volume );
			
			if ( showWaveEffect )
			{
				// The effect gets ReturnWaveEffect as its completion callback, which stops it and
				// returns it to the pool.
				this.GetWaveEffect().Initialize( this.ReturnWaveEffect, fromScreenPosition, color );
			}
		}
	}
	
	/// <summary>
	/// Takes an effect from the pool and tracks it in playingEffects until it is returned.
	/// </summary>
	public GlowWaveEffect GetWaveEffect()
	{
		GlowWaveEffect wave = this.notePlayEffectPool.Get();
		this.playingEffects.Add( wave );
		return wave;
	}
	
	public void SpeakerClicked()
	{
		// Replays the target quietly and briefly, with an effect from the speaker.
		this.PlayMidiNote( this.TargetPitch, this.Speaker.transform.position, this.Speaker.BGImage.color, PlayerPlayDuration, 0.2f, true );
		this.Speaker.StartPlayAnimation();
	}
	
	public void PitchChanged( int pitch, Vector3 fromScreenPosition )
	{
		// Plays the pitch the player is moving through, at low volume and without an effect, so
		// the player can compare it with the target.
		this.PlayMidiNote( pitch, fromScreenPosition, this.Speaker.BGImage.color, PlayerPlayDuration, 0.2f, false );
	}
	
	public void PlayButtonClicked()
	{
		this.GameFSM.DoTransition( Action.PlayButtonPressed );
	}
	
	public void NoteChosen( int note )
	{
		// The pitch is stored before the transition, because entering Rating reads it right away.
		this.lastPitchPicked = note;
		this.GameFSM.DoTransition( Action.PlayerSelectedNote );
	}
}
