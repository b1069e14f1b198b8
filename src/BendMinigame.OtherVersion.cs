/*
 * Runs a guitar bend exercise. Awake subscribes to static menu and gameplay events, reads the
 * intro texts from MiniGameMain.BendGameParameters and calls Restart. Restart rewinds the exercise
 * song, fetches its evaluator and subscribes to the evaluator's event and bend streams.
 * CurrentEventId walks through the exercise events. For each event, PrepareNextBend works out the
 * start and target MIDI notes and looks up the Guitar Pro beat at the same index.
 * HandleBendEvaluation copies the live pitch data into public properties for display, and the
 * static events tell listeners when the game is initialized, moves to the next note or reaches the
 * end screen.
 */
using Analysis;
using DSPBase;
using static MidiUtilities;
using Drasaren.WelEvaluator;
using LanleTor;
using PhoneGuitarTab.Tablature.GuitarPro;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;
using ExpressionType = Drasaren.WelEvaluator.ExpressionType;

public class BendMinigame : MonoBehaviour
{
    /// <summary>
    /// Status of the current bend. Each PrepareNextBend resets it to NotEvaluated, and the two
    /// evaluation handlers change it.
    /// </summary>
    public enum EvaluationStatus
    {
        NotEvaluated,
        Succeeded,
        Failed
    }

    public const ExpressionType BendExpression = ExpressionType.Bend;

    public delegate void BendGameEventHandler<T>(T arg);
    public delegate void BendGameEventHandler();
    /// <summary>
    /// Raised only by HandleOnSongRestarted, when the first exercise event has a bend expression,
    /// and always before PrepareNextBend raises OnNextNote. Because it is static, listeners can get
    /// the instance without holding a reference to it.
    /// </summary>
    public static event BendGameEventHandler<BendMinigame> OnInitialized;
    public static event BendGameEventHandler OnNextNote;
    public static event BendGameEventHandler OnShowEndScreen;
    public static Action<MissionInfo.TitleAndDescription> OnShowPresent_Text;

    public MiniGameMain MiniGameMain { get; private set; }
    public string IntroScreenTitleText { get; private set; }
    public string IntroScreenDescriptionText { get; private set; }

    public float BendAmount { get; private set; }
    public int CurrentEventId { get; private set; }
    /// <summary>
    /// Set to -1 by Restart, and also when the event does not resolve to a single note.
    /// </summary>
    public float StartMidiNote { get; private set; }
    public float TargetMidiNote { get; private set; }
    public float CurrentMidiNote { get; private set; }
    /// <summary>
    /// Reused buffer that is reallocated only when the evaluator's curve length changes.
    /// NumberOfPitchCurvePoints holds the count reported for the current playback speed.
    /// </summary>
    public float[] MeasuredPitchCurveMIDI { get; private set; }
    public int NumberOfPitchCurvePoints { get; private set; }
    public int AcceptedMilestones { get; private set; }
    public EvaluationStatus CurrentEvaluationStatus { get; private set; }
    public Bend CurrentBend { get; private set; }
    public Beat CurrentBeat { get; private set; }

    private WelEvaluator welEvaluator;
    private ExerciseSong exerciseSong;
    /// <summary>
    /// Set by OnExitGame or by success on the last event. It stops the step-mode switching and bend
    /// updates, and it keeps OnShowEndScreen from firing twice.
    /// </summary>
    private bool gameEnded;
    
    /// <summary>
    /// Restart clears it before subscribing again, which disposes the earlier subscriptions so the
    /// handlers are not attached twice. OnDestroy disposes it.
    /// </summary>
    private readonly CompositeDisposable evaluationSubscriptions = new CompositeDisposable();

    void Awake()
	{
        MiniGameMain.OnShow_PauseMenu += PauseGameplay;
        MainGameplayController.OnBeginningOfPart_MiniGame += OnSongReady;
        MiniGamePresentMenu.OnHidePresentScreen += OnStartGamePlay;
        MiniGameMain.OnResume_Pressed += OnStartGamePlay;
        PauseMenuPage.OnRestart_Pressed += OnRestart;
        PauseMenuPage.OnExit_Pressed += OnExitGame;
        MiniGameEndMenu.OnRestart_Pressed += OnRestart;
        MiniGameEndMenu.OnExit_Pressed += OnExitGame;

        // Runs after the subscriptions above, so the Restart inside Initialize already happens
        // during Awake.
        Init();
	}

	private void Update()
	{
	    if (ShouldUpdate())
	    {
	        EnsureStepMode();
	    }
    }

    /// <summary>
    /// The events are static, so every handler added in Awake must be removed here, or the
    /// destroyed instance would still receive calls.
    /// </summary>
    void OnDestroy()
	{
		evaluationSubscriptions.Dispose();

        MiniGameMain.OnShow_PauseMenu -= PauseGameplay;
        MainGameplayController.OnBeginningOfPart_MiniGame -= OnSongReady;
        MiniGamePresentMenu.OnHidePresentScreen -= OnStartGamePlay;
        MiniGameMain.OnResume_Pressed -= OnStartGamePlay;
        PauseMenuPage.OnRestart_Pressed -= OnRestart;
        PauseMenuPage.OnExit_Pressed -= OnExitGame;
        MiniGameEndMenu.OnRestart_Pressed -= OnRestart;
        MiniGameEndMenu.OnExit_Pressed -= OnExitGame;
    }
	
    void OnRestart()
    {
        Restart();
    }

	void Init()
	{
		MiniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

		Initialize(MiniGameMain.BendGameParameters);
	}

    void PauseGameplay()
    {
        SingletonBehaviour<MainGameplayController>.Instance.Pause(true, true);
    }

    void OnSongReady()
    {
        HandleOnSongRestarted();
    }

    void OnStartGamePlay()
    {
        SingletonBehaviour<MainGameplayController>.Instance.Play();
    }

    void OnExitGame()
    {
        gameEnded = true;

        if (exerciseSong != null)
        {
            exerciseSong.SetExerciseStepMode(false);
        }

		/* Note: We set the mode to ignore so that late evaluation
		 * doesn't strip points. */
		if(welEvaluator != null) {
            welEvaluator.SetBendEvaluationMode(BendEvaluationMode.Ignore);
        }

        SingletonBehaviour<MainGameplayController>.Instance.Stop();
    }

    /// <summary>
    /// The order matters. State is reset first, the song is rewound, and then the evaluator is
    /// fetched and subscribed. HandleOnSongRestarted runs last because it reads welEvaluator.
    /// </summary>
    private void Restart()
    {
        gameEnded = false;

        exerciseSong = DspAccess.GetExerciseSong();

        StartMidiNote = -1;
        TargetMidiNote = -1;
        CurrentBend = null;
        CurrentBeat = null;
        BendAmount = -1;
        CurrentEventId = 0;
        
        // The controller is restarted only when playback has moved past zero.
        if (HasGameStarted())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Restart();
        }

        if (SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause(true, true);
        }

        DspAccess.GetExerciseAudioTrack().SeekPlaybackPosition(TimeSpan.Zero, true);
        
        exerciseSong.SetExerciseStepMode(false);

        OnShowPresent_Text?.Invoke(new MissionInfo.TitleAndDescription(IntroScreenTitleText, IntroScreenDescriptionText, null));

        exerciseSong.ResetExerciseEvaluation();

        welEvaluator = exerciseSong.GetWelEvaluator();

        // Nothing in this class switches the bend evaluation mode away from Ignore.
        welEvaluator.SetBendEvaluationMode(
            BendEvaluationMode.Ignore);

        evaluationSubscriptions.Clear();

        evaluationSubscriptions.Add(welEvaluator.EventEvaluated
            .Subscribe(HandleEventEvaluation));

        evaluationSubscriptions.Add(welEvaluator.BendEvaluationUpdated
            .Subscribe(HandleBendEvaluation));

        HandleOnSongRestarted();
    }

    private void Initialize(Dictionary<string, object> receivedData)
    {
        IntroScreenTitleText = MapData.Get(receivedData, "intro_screen_title", true, string.Empty);
        IntroScreenDescriptionText = MapData.Get(receivedData, "intro_screen_description", true, string.Empty);

        Restart();
    }

    /// <summary>
    /// Also runs on OnBeginningOfPart_MiniGame. It rewinds CurrentEventId to 0 and prepares the
    /// first bend.
    /// </summary>
    private void HandleOnSongRestarted()
    {
        if (welEvaluator.mainExerciseData.Count == 0)
        {
            Debug.LogWarning("No data in evaluator when BendMinigame.HandleSongRestarted called");
            return;
        }

        // Skips the work when event 0 already has a bend loaded and playback is still at zero, so
        // OnInitialized and OnNextNote are not raised again.
        if (CurrentEventId == 0 && CurrentBend != null && !HasGameStarted())
        {
            /* Nothing has started; don't do anything. */
            return;
        }

        CurrentEventId = 0;

        var initialEvent = welEvaluator.ExerciseEventAt(CurrentEventId);

        var bendExpression = ExerciseEvent.Expression.Invalid;

        if (!initialEvent.Expressions.HasValue)
        {
            Debug.LogWarning("Invalid data in evaluator when BendMinigame.HandleSongRestarted called");
            return;
        }

        // Takes the first bend expression of the first event. If there is none, the method returns
        // without raising OnInitialized.
        foreach (var expr in initialEvent.Expressions.Value)
        {
            if (expr.Type.IsBend())
            {
                bendExpression = expr;
                break;
            }
        }

        if (!bendExpression.IsValid)
        {
            return;
        }

        OnInitialized?.Invoke(this);

        PrepareNextBend(initialEvent, bendExpression);
    }

    /// <summary>
    /// True only when the song and its audio track exist and playback is past zero.
    /// </summary>
    public bool HasGameStarted()
    {
        if (exerciseSong == null || DspAccess.GetExerciseAudioTrack() == null)
        {
            return false;
        }

        return DspAccess.GetExerciseAudioTrack().CurrentPlaybackPosition > TimeSpan.Zero;
    }

    private void PrepareNextBend(ExerciseEvent currentEvent, ExerciseEvent.Expression bendExpression)
    {
        CurrentMidiNote = -1;
        MeasuredPitchCurveMIDI = null;
        NumberOfPitchCurvePoints = 0;
        AcceptedMilestones = 0;
        BendAmount = bendExpression.MidiExtent;
        // A null note value becomes -1. Example: a start note of 64 with a MidiExtent of 2 gives
        // TargetMidiNote 66.
        StartMidiNote = FretsAndActions.GetSingleNoteMidiValue(currentEvent,welEvaluator.GetOpenStringMidiNotes()) ?? -1;
        TargetMidiNote = StartMidiNote + BendAmount;
        CurrentBend = null;
        CurrentBeat = null;

        var beats = SingletonBehaviour<MainGameplayController>.Instance.LoadedGuitarProNotes;

        // Guitar Pro beats are indexed by CurrentEventId. CurrentBend and CurrentBeat are set only
        // when that beat has exactly one note with effects; otherwise both stay null.
        if (beats != null && CurrentEventId < beats.LoadedGuitarProBeats.Count)
        {
            var notes = beats.LoadedGuitarProBeats[CurrentEventId].Notes;


            if (notes != null && notes.Length == 1 && notes[0].Effects != null)
            {
                CurrentBend = notes[0].Effects.Bend;
                CurrentBeat = beats.LoadedGuitarProBeats[CurrentEventId];
            }
        }

        SetEvaluationStatus(EvaluationStatus.NotEvaluated);

        OnNextNote?.Invoke();
    }

    /// <summary>
    /// Called from Update only while the game has started and not ended. It switches on step mode
    /// once, after playback passes one second.
    /// </summary>
    private void EnsureStepMode()
    {
        if (exerciseSong == null)
        {
            return;
        }

        if (exerciseSong.GetExerciseStepMode())
        {
            /* Already in step mode; do nothing. */
            return;
        }

        if (DspAccess.GetExerciseAudioTrack().CurrentPlaybackPosition > TimeSpan.FromSeconds(1))
        {
            exerciseSong.SetExerciseStepMode(true);
        }
    }

    private void SetEvaluationStatus(EvaluationStatus newStatus)
    {
        if (CurrentEvaluationStatus == newStatus)
        {
            return;
        }

        CurrentEvaluationStatus = newStatus;
    }

    private bool ShouldUpdate()
    {
        return HasGameStarted() && !gameEnded;
    }

    /// <summary>
    /// Assessments for other events and failed assessments are ignored. Example with 5 events:
    /// success on event 3 prepares event 4, and success on event 4 raises the end screen and sets
    /// gameEnded.
    /// </summary>
    private void HandleEventEvaluation(EventSuccessAndTiming assessment)
    {
        if (assessment.EventId != CurrentEventId)
        {
            return;
        }

        if (assessment.Success)
        {
            SetEvaluationStatus(EvaluationStatus.Succeeded);

            if (CurrentEventId < exerciseSong.GetExerciseEventCount() - 1)
            {
                CurrentEventId += 1;

                var nextEvent = welEvaluator.ExerciseEventAt(CurrentEventId);

                // Events after the first take their bend expression from GetBendExpressionIfAny
                // instead of the loop in HandleOnSongRestarted.
                PrepareNextBend(nextEvent, nextEvent.GetBendExpressionIfAny());
            }
            else
            {
                if(OnShowEndScreen != null && !gameEnded) {
                    OnShowEndScreen();
                }

                gameEnded = true;
            }
        }
    }

    /// <summary>
    /// Ignored before playback starts, after the game ends, and for any event other than the
    /// current one.
    /// </summary>
    private void HandleBendEvaluation(BendEvaluationState state)
    {
        if (!ShouldUpdate())
        {
            return;
        }

        if (state.EventId != CurrentEventId)
        {
            return;
        }

        if (state.Evaluated)
        {
            if (state.AcceptedMilestones > 0)
            {
                SetEvaluationStatus(EvaluationStatus.Failed);
            }
            else
            {
                SetEvaluationStatus(EvaluationStatus.NotEvaluated);
            }
        }

        AcceptedMilestones = state.AcceptedMilestones;
        CurrentMidiNote = state.LatestMeasuredPitchMIDI;

        if (MeasuredPitchCurveMIDI == null ||
            MeasuredPitchCurveMIDI.Length != state.PitchCurveMidi.Length)
        {
            MeasuredPitchCurveMIDI = new float[state.PitchCurveMidi.Length];
        }

        // Copies the whole evaluator curve. NumberOfPitchCurvePoints, set below, is a separate
        // count for the current speed.
        Array.Copy(
            state.PitchCurveMidi,
            MeasuredPitchCurveMIDI,
            MeasuredPitchCurveMIDI.Length);

        var track = DspAccess.GetExerciseAudioTrack();

        NumberOfPitchCurvePoints = state.CurveLengthAtSpeed((float)track.PlaybackSpeed);

        /* Get the status back into evaluation not started when, for example, current measured note goes recently out of tune from the expected bend. */
        if (AcceptedMilestones == 0 && CurrentEvaluationStatus != EvaluationStatus.NotEvaluated)
        {
            SetEvaluationStatus(EvaluationStatus.NotEvaluated);
        }
    }
}
