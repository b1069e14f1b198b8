/*
 * Drives a step-by-step bend exercise that walks through the exercise events one bend at a time.
 * Restart clears the bend state, pauses playback, shows the intro text, resets evaluation, sets
 * the evaluator to bend trainer mode and rebinds its two streams before preparing the first bend.
 * An event success whose id matches CurrentEventId advances to the next event and recomputes the
 * start and target MIDI notes, raising OnNextNote. After the last event it raises OnShowEndScreen
 * once. Live bend updates copy the measured pitch curve and milestone count into public properties
 * for display, and Update turns on step mode once playback passes one second.
 */
using System;
using LanleTor;
using UniRx;
using PhoneGuitarTab.Tablature.GuitarPro;
using Drasaren.WelEvaluator;
using UnityEngine;

public class BendMinigame : MonoBehaviour
{
    public const ExpressionType BendExpression = ExpressionType.bend;

    private Drasaren.WelEvaluator.WelEvaluator welEvaluator;
    private ExerciseSong exerciseSong;

    public delegate void ControllerEvaluation<T>(T args);
    public delegate void ControllerEventHandler();

    public static event ControllerEvaluation<BendMinigame> OnInitialized;
    public static event ControllerEventHandler OnNextNote;

    public static event ControllerEventHandler OnShowEndScreen;
    public static event MiniGameLickLogic.PresentDelegate<MiniGame.TutorialInfo> OnShowPresent_Text;

    /// <summary>
    /// Holds the two evaluator subscriptions; Restart clears it before subscribing again and
    /// OnDestroy disposes it.
    /// </summary>
    private readonly CompositeDisposable evaluationSubscriptions = new CompositeDisposable();

    // How many semitones the note should be bent
    public float BendAmount { get; private set; }

    /// <summary>
    /// Index of the exercise event being played; evaluation results carrying any other id are
    /// ignored, and it returns to 0 on Restart and in HandleOnSongRestarted.
    /// </summary>
    public int CurrentEventId { get; private set; }
    /// <summary>
    /// Start, target and bend amount are -1 after Restart until a bend is prepared; the target is
    /// start plus BendAmount, e.g. start 64 with an extent of 2 gives 66.
    /// </summary>
    public float StartMidiNote { get; private set; }
    public float TargetMidiNote { get; private set; }
    /// <summary>
    /// Stays -1 after each PrepareNextBend until the first bend update for that event arrives.
    /// </summary>
    public float CurrentMidiNote { get; private set; }

    /// <summary>
    /// Copy of the evaluator's latest pitch curve; NumberOfPitchCurvePoints holds
    /// CurveLengthAtSpeed for the track's current playback speed.
    /// </summary>
    public float[] MeasuredPitchCurveMIDI { get; private set; }
    public int NumberOfPitchCurvePoints { get; private set; }
    public int AcceptedMilestones { get; private set; }

    public enum EvaluationStatus { NotEvaluated, Succeeded, Failed }
    public EvaluationStatus CurrentEvaluationStatus { get; private set; }

    public Bend CurrentBend { get; private set; }
    public Beat CurrentBeat { get; private set; }

    public MiniGameMain MiniGameMain { get; private set; }

    public string IntroScreenTitleText { get; private set; }
    public string IntroScreenDescriptionText { get; private set; }

    /// <summary>
    /// The static events hold references to this instance until OnDestroy removes each subscription
    /// made here; Init then runs a full Restart.
    /// </summary>
    private void Awake ()
    {
        MainGameplayController.OnBeginningOfPart_MiniGame += OnSongReady;
        MiniGamePresentMenu.OnHidePresentScreen       += OnStartGamePlay;
        MiniGamePauseMenu.OnResume_Pressed        += OnStartGamePlay;
        MiniGamePauseMenu.OnRestart_Pressed       += OnRestart;
        MiniGamePauseMenu.OnExit_Pressed          += OnExitGame;
        MiniGameEndMenu.OnRestart_Pressed += OnRestart;
        MiniGameEndMenu.OnExit_Pressed    += OnExitGame;

        Init();
    }

    /// <summary>
    /// Step mode is forced only while playback has started and the game has not ended.
    /// </summary>
    private void Update()
    {
        if (ShouldUpdate())
        {
            EnsureStepMode();
        }
    }

    /// <summary>
    /// Set by OnExitGame and after the last event succeeds, cleared by Restart; while true, Update
    /// and bend updates are skipped and the end screen is not raised again.
    /// </summary>
    bool gameEnded = false;

    void OnDestroy()
    {
        evaluationSubscriptions.Dispose();

        MainGameplayController.OnBeginningOfPart_MiniGame -= OnSongReady;
        MiniGamePresentMenu.OnHidePresentScreen       -= OnStartGamePlay;
        MiniGamePauseMenu.OnResume_Pressed        -= OnStartGamePlay;
        MiniGamePauseMenu.OnRestart_Pressed       -= OnRestart;
        MiniGamePauseMenu.OnExit_Pressed          -= OnExitGame;

        // ending menu
        MiniGameEndMenu.OnRestart_Pressed -= OnRestart;
        MiniGameEndMenu.OnExit_Pressed    -= OnExitGame;
    }

    // Start from beginning
    private void OnRestart()
    {
        this.Restart();
    }

    private void Init()
    {
        // Reads the MiniGameMain singleton and initializes from its bend parameters, which ends in
        // Restart.
        this.MiniGameMain = SingletonBehaviour<MiniGameMain>.Instance;
        Initialize(MiniGameMain.bendGameParameters);
    }

    private void OnSongReady()
    {
        this.HandleOnSongRestarted();
    }

    // NOTE: used for both present screen and pause screen resume.
    private void OnStartGamePlay()
    {
        // Guards against calling Play on playback that is already running.
        if (!SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Play();
        }
    }

    private void OnExitGame ()
    {
        // Marked ended first so Update stops forcing step mode and later bend updates are dropped.
        gameEnded = true;

        // If user presses exit button
        // Prevent hanging step mode
        if (exerciseSong != null)
        {
            this.exerciseSong.SetExerciseStepMode(false);
        }

        if (welEvaluator != null)
        {
            welEvaluator.SetBendEvaluationMode(BendEvaluationMode.bendTrainer);
        }

        SingletonBehaviour<MainGameplayController>.Instance.Stop();
    }

    private void Restart()
    {
        gameEnded = false;

        // The song is fetched again on each restart, so the step mode, evaluation and evaluator
        // calls below act on the song returned here.
        exerciseSong = LanleTor.Instance.GetExerciseSong();
        StartMidiNote = -1;
        TargetMidiNote = -1;
        CurrentBend = null;
        CurrentBeat = null;
        BendAmount = -1;
        // Resetting to 0 with CurrentBend null lets HandleOnSongRestarted prepare the first bend
        // again instead of returning early.
        CurrentEventId = 0;
        // Stop everything just like any other restart
        if (HasGameStarted())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Restart();
        }

        // Playback is paused after the controller restart; closing the intro screen calls
        // OnStartGamePlay, which plays again.
        if (SingletonBehaviour<MainGameplayController>.Instance.IsPlaying())
        {
            SingletonBehaviour<MainGameplayController>.Instance.Pause(true);
        }

        // Step mode stays off until EnsureStepMode turns it on after one second of playback.
        this.exerciseSong.SetExerciseStepMode(false);

        if (OnShowPresent_Text != null)
        {
            OnShowPresent_Text(new MiniGame.TutorialInfo(IntroScreenTitleText, IntroScreenDescriptionText, null));
        }

        exerciseSong.ResetExerciseEvaluation();
        this.welEvaluator = this.exerciseSong.GetWelEvaluator();
        this.welEvaluator.SetBendEvaluationMode(BendEvaluationMode.bendTrainer);
        // Clearing disposes the previous subscriptions, so each restart keeps one handler per
        // evaluator stream.
        evaluationSubscriptions.Clear ();
        evaluationSubscriptions.Add(this.welEvaluator.EventEvaluated.Subscribe(this.HandleEventEvaluation));
        evaluationSubscriptions.Add(this.welEvaluator.BendEvaluationUpdated.Subscribe(this.HandleBendEvaluation));

        // Prepares the first bend now rather than waiting for the next beginning-of-part event.
        this.HandleOnSongRestarted();
    }

    private void Initialize(System.Collections.Generic.Dictionary<string, object> datasheet)
    {
        // Both texts are read before Restart, which passes them to the intro screen.
        IntroScreenTitleText        = DataConversionUtils.Get(datasheet, "intro_screen_title", true, string.Empty);
        IntroScreenDescriptionText  = DataConversionUtils.Get(datasheet, "intro_screen_description", true, string.Empty);

        Restart();
    }

    private void HandleOnSongRestarted()
    {
        // With no evaluator events there is nothing to prepare, so it warns and leaves the
        // previous bend state as it was.
        if (this.welEvaluator.evaluatorEvents.Count == 0)
        {
            Debug.LogWarning("No data in evaluator when BendMinigame.HandleSongRestarted called");
            return;
        }

        // Since Restart nulls CurrentBend, the first call after a restart always passes this
        // check.
        if (CurrentEventId == 0 && CurrentBend != null && !HasGameStarted())
        {
            // Game not started so no point in redisplaying the very first bend target, as it's already set.
            return;
        }

        CurrentEventId = 0;
        
        var firstEvent = welEvaluator.ExerciseEventAt(CurrentEventId);
        var bendExpression = ExerciseEvent.Expression.Invalid;
        // An event without expressions has no bend to show, so preparation stops with a warning.
        if (!firstEvent.Expressions.HasValue)
        {
            Debug.LogWarning("Invalid data in evaluator when BendMinigame.HandleSongRestarted called");
            return;
        }

        var expressions = firstEvent.Expressions.Value;
        // Takes the first expression whose type is a bend; if none is found bendExpression stays
        // Invalid and the method returns before OnInitialized is raised.
        for (int i = 0; i < expressions.Length; i++)
        {
            if (expressions[i].Type.IsBend())
            {
                bendExpression = expressions[i];
                break;
            }
        }

        if (!bendExpression.IsValid)
        {
            return;
        }
        
        // OnInitialized is raised before PrepareNextBend, so listeners get this instance before
        // the first OnNextNote.
        if (OnInitialized != null)
        {
            OnInitialized(this);
        }
        PrepareNextBend(firstEvent, bendExpression);
    }

    /// <summary>
    /// The game counts as started once the exercise audio track's playback position is past zero; a
    /// missing song or track counts as not started.
    /// </summary>
    public bool HasGameStarted()
    {
        if (exerciseSong == null || exerciseSong.GetExerciseAudioTrack() == null)
        {
            return false;
        }

        return exerciseSong.GetExerciseAudioTrack().CurrentPlaybackPosition > TimeSpan.Zero;
    }

    private void PrepareNextBend (ExerciseEvent exerciseEvent, ExerciseEvent.Expression bendExpression)
    {
        // Reset indicators to off
        CurrentMidiNote = -1;
        MeasuredPitchCurveMIDI = null;
        NumberOfPitchCurvePoints = 0;
        AcceptedMilestones = 0;

        BendAmount = bendExpression.MidiExtent;
        // The start note comes from the event's single note and the open string MIDI notes; a null
        // result becomes -1.
        StartMidiNote = FretsAndActions.GetSingleNoteMidiValue(exerciseEvent, welEvaluator.GetOpenStringMidiNotes()) ?? -1;
        TargetMidiNote = StartMidiNote + BendAmount;

        this.CurrentBend = null;
        this.CurrentBeat = null;
        // The Guitar Pro beat is looked up by the same index as the exercise event; CurrentBend
        // and CurrentBeat stay null unless that beat exists, has exactly one note and that note
        // has effects.
        var gpNotes = SingletonBehaviour<MainGameplayController>.Instance.LoadedGuitarProNotes;
        if (gpNotes != null && CurrentEventId < gpNotes.LoadedGuitarProBeats.Count)
        {
            var bendNotes = gpNotes.LoadedGuitarProBeats[CurrentEventId].Notes;
            if (bendNotes != null && bendNotes.Length == 1 && bendNotes[0].Effects != null)
            {
                CurrentBend = bendNotes[0].Effects.Bend;
                CurrentBeat = gpNotes.LoadedGuitarProBeats[CurrentEventId];
            }
        }

        // Each new bend starts unevaluated.
        this.SetEvaluationStatus(EvaluationStatus.NotEvaluated);

        // Show the bend target etc
        if (OnNextNote != null)
        {
            OnNextNote();
        }
    }

    private void EnsureStepMode ()
    {
        // Returns when there's no song or step mode is already on, so the switch below is made
        // only once per run.
        if (exerciseSong == null)
        {
            return;
        }

        if (exerciseSong.GetExerciseStepMode())
        {
            return;
        }

        // Hack
        // Set song to step mode activated
        // When playback goes over 1 second

        if (exerciseSong.GetExerciseAudioTrack().CurrentPlaybackPosition > TimeSpan.FromSeconds(1))
        {
            exerciseSong.SetExerciseStepMode(true);
        }
    }

    /// <summary> Sets the current bend evaluation status </summary>
    private void SetEvaluationStatus(EvaluationStatus evaluation)
    {
        if (CurrentEvaluationStatus == evaluation)
        {
            return;
        }

        CurrentEvaluationStatus = evaluation;
    }
    
    private bool ShouldUpdate ()
    {
        return HasGameStarted() && gameEnded == false;
    }

    private void HandleEventEvaluation(EventSuccessAndTiming eventResult)
    {
        if (eventResult.EventId != CurrentEventId)
        {
            // The evaluation is tardy, don't care anymore.
            return;
        }

        // Failed event results change nothing here; the Failed status is set only in
        // HandleBendEvaluation.
        if (eventResult.Success)
        {
            this.SetEvaluationStatus(EvaluationStatus.Succeeded);

            // Advances while events remain: with 5 events, successes on ids 0 to 3 move on and a
            // success on id 4 ends the lick.
            if (CurrentEventId < exerciseSong.GetExerciseEventCount() - 1)
            {
                // +Prepare next target bend note
                ++CurrentEventId;
                var nextEvent = welEvaluator.ExerciseEventAt(CurrentEventId);
                PrepareNextBend(nextEvent, nextEvent.GetBendExpressionIfAny());
            }
            else
            {
                // Lick has ended. Go to end menu
                if (OnShowEndScreen != null && !gameEnded)
                {
                    OnShowEndScreen();
                }
                // Setting gameEnded also stops Update and drops later bend updates, and the check
                // above raises the end screen only once even if the last event succeeds again.
                gameEnded = true;
            }
        }
    }

    private void HandleBendEvaluation(BendEvaluationState state)
    {
        // Bend updates are ignored before playback starts and after the game ends.
        if (!this.ShouldUpdate())
        {
            return;
        }

        if (state.EventId != CurrentEventId)
        {
            // The evaluation is tardy, don't care anymore.
            return;
        }

        if (state.Evaluated)
        {
            if (state.AcceptedMilestones > 0)
            {
                this.SetEvaluationStatus(EvaluationStatus.Failed);
            }
            else
            {
                this.SetEvaluationStatus(EvaluationStatus.NotEvaluated);
            }
        }
        
        this.AcceptedMilestones = state.AcceptedMilestones;
        this.CurrentMidiNote = state.LatestMeasuredPitchMIDI;
        // The array is reused while the curve length stays the same and replaced only when it
        // changes, so readers may see the same array filled with new values.
        if (MeasuredPitchCurveMIDI == null || MeasuredPitchCurveMIDI.Length != state.PitchCurveMidi.Length)
        {
            MeasuredPitchCurveMIDI = new float[state.PitchCurveMidi.Length];
        }
        Array.Copy(state.PitchCurveMidi, MeasuredPitchCurveMIDI, MeasuredPitchCurveMIDI.Length);

        var track = LanleTor.Instance.GetExerciseAudioTrack();
        NumberOfPitchCurvePoints = state.CurveLengthAtSpeed((float) (track.PlaybackSpeed));

        // Whatever the evaluated flag, a milestone count of zero returns the status to
        // NotEvaluated, so Failed holds only while milestones are above zero.
        if (AcceptedMilestones == 0 && CurrentEvaluationStatus != EvaluationStatus.NotEvaluated)
        {
            this.SetEvaluationStatus(EvaluationStatus.NotEvaluated);
        }
    }
}
