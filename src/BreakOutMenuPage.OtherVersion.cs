/*
 * Runs a sung-note breakout minigame page, where the voice steers a paddle and a ball breaks
 * blocks. Show opens the page and Initialize hooks ball events and builds the shared object-name
 * dictionary. InitializeGame then resets lives and score and starts either the tutorial or an
 * intro message, each of which ends in BeginStartSequence. CreateLevel, or CreateNewRandomLevel
 * when the task data has zero rows, sets the note range and synth, then StartTextsAnimation plays
 * the notes, spawns blocks, animates Ready/Go and releases the ball. currentState and the stored
 * coroutine handles let pause, replay, skip and restart cut in, and block hits or lost lives end
 * in FinishGame.
 */
using DG.Tweening;
using UniRx;
using Privaren.Models;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Zenject;

public class BreakOutMenuPage : VoiceMinigame<BreakOutMenuPage>, IHaveGuide
{
    /// <summary>
    /// Seconds each note sounds in PlayMidiNotes; StartTextsAnimation waits NoteDuration *
    /// steps.Length for the whole phrase, e.g. 4 steps wait 4 s.
    /// </summary>
    private const float NoteDuration = 1.0f;
    private const float IntroAnimationTime = 1.5f;
    private const string IntroText = "Sing the right notes to stay alive & break as\nmany gems as you can!";
    /// <summary>
    /// Wait after block creation starts; StartTextsAnimation spreads block spawns over 2 s in
    /// total, the same as this value.
    /// </summary>
    private const float MaxTimeForDelay = 2.0f;
    private const float PauseInterruptionSpawnDelay = 0.4f;
    /// <summary>
    /// Pause between the Go text ending and the first ball release.
    /// </summary>
    private const float BallStartReleaseDelay = 0.5f;
    /// <summary>
    /// Delay before ShowButtonReplay re-releases the ball after a life is lost.
    /// </summary>
    private const float BallRespawnReleaseDelay = 1.5f;

    /// <summary>
    /// Normal means the ball is in play, PlaySounds a replay of the notes with the ball hidden,
    /// StartSequence the intro animation, Restarting the gap after a lost life, and Tutorial the
    /// guided steps.
    /// </summary>
    private enum MiniGameState
    {
        Normal,
        PlaySounds,
        StartSequence,
        Restarting,
        Tutorial,
    }

    public BreakOutVoiceMagnet VoiceMagnet;
    public BreakOutBall Ball;
    public GameObject PlayArea;
    public BreakOutBlocks Blocks;
    public BreakOutPaddle Paddle;
    public BreakOutScore Score;
    public BreakOutWalls Walls;
    public BreakOutNoteRange NoteRange;
    public Image MagnetButton;

    [SerializeField]
    private Transform readyText;
    [SerializeField]
    private Transform goText;
    [SerializeField]
    private ButtonListenSwitch buttonReplay;

    [SerializeField]
    private Image pauseAreaTrigger;

    [SerializeField]
    private PauseMiniGameTrigger pauseTrigger;

    private GuideHelper guideHelper;
    private BreakOutTutorial tutorial;

    private float playAreaHeight;

    /// <summary>
    /// Counted up per hit and reset in NewLevel; CalculateCompletionAndStars computes its own local
    /// count from Blocks instead of reading this field.
    /// </summary>
    private int destroyedBlocks;
    /// <summary>
    /// Starts at 3 in InitializeGame and drops by one per ball lost in OnPlayerFail.
    /// </summary>
    private int lifes;

    private MiniGameState currentState;
    /// <summary>
    /// Handle of the replay started by OnReplayNotes, kept so a second press can stop that
    /// coroutine.
    /// </summary>
    private Coroutine activeListenCoroutine;

    private const float AcceptedActivityLevel = 0.7f;

    [Inject]
    private void InjectDependencies(GuideHelper guideHelper)
    {
        this.guideHelper = guideHelper;
    }

    /// <summary>
    /// PlayMidiNotes and OnReplayNotes only bring the ball back when this is true, so a replay that
    /// ends while paused leaves the ball hidden.
    /// </summary>
    public bool Playing
    {
        get;
        set;
    }

    /// <summary>
    /// In the tutorial only the tutorial is shown again; during a replay the ball stays hidden
    /// because PlayMidiNotes releases it when the notes finish.
    /// </summary>
    public void Play()
    {
        Playing = true;
        EvaluationRunner.PauseEvaluation = false;
        ResumeTimer();

        if (currentState == MiniGameState.Tutorial)
        {
            tutorial.TutorialVisible = true;
        }
        else if (currentState != MiniGameState.PlaySounds)
        {
            Ball.gameObject.SetActive(true);
            Ball.ReleaseBall();
        }
    }

    public void Pause()
    {
        if (currentState == MiniGameState.Tutorial)
        {
            tutorial.TutorialVisible = false;
        }

        // A running intro is abandoned: all coroutines stop and the level is built at once, so
        // resuming never restarts the intro.
        if (startAnimationCoroutine != null)
        {
            StopAllCoroutines();
            playMidiCoroutine = null;
            startAnimationCoroutine = null;
            Blocks.CancelCreateBlocks();
            DirectLevelInitialization();
        }

        // These lines run after DirectLevelInitialization, so they undo its ball release and
        // evaluation resume, leaving the built level frozen.
        Playing = false;
        EvaluationRunner.PauseEvaluation = true;
        Ball.Pause();
        Ball.gameObject.SetActive(false);
        PauseTimer();
    }

    public void Restart()
    {
        if(tutorial != null)
        {
            tutorial.Deinitialize();
            tutorial = null;
        }

        // Stopping coroutines and the pending ShowButtonReplay call keeps the previous round from
        // releasing the ball or changing state in the new one.
        StopAllCoroutines();
        CancelInvoke(nameof(ShowButtonReplay));
        playMidiCoroutine = null;
        startAnimationCoroutine = null;
        pauseAreaTrigger.raycastTarget = false;
        Paddle.HideInstruction();
        InitializeGame();
        EvaluationRunner.PauseEvaluation = false;
        ResumeTimer();
    }

    public void Skip()
    {
        // BeginStartSequence runs before StopAllCoroutines so CreateLevel still sets numRows,
        // numCols and the note range that DirectLevelInitialization needs; the intro coroutine it
        // starts is then stopped right away.
        if (currentState == MiniGameState.Tutorial)
        {
            GlobalVariables.BreakTheNotesTutorialDone.Value = true;
            tutorial.Deinitialize();
            tutorial = null;
            NoteRange.gameObject.SetActive(true);
            BeginStartSequence();
            StopAllCoroutines();
            playMidiCoroutine = null;
            startAnimationCoroutine = null;

            Playing = true;
            Blocks.CancelCreateBlocks();
            DirectLevelInitialization();
        }
        else
        {
            // Outside the tutorial, skipping ends the game and rates the blocks broken so far.
            FinishGame();
        }
    }

    public void Back()
    {
        Close();
    }

    /// <summary>
    /// Filled by the paddle, walls and blocks, then given to Ball.Initialize; Initialize clears it
    /// first so a second initialization does not keep old entries.
    /// </summary>
    private Dictionary<BreakOutObjectType, string> objectNames = new Dictionary<BreakOutObjectType, string>();

    public static void Show(Task task)
    {
        // Only one page instance is opened; a call while it is visible does nothing.
        if (Visible.Value) return;
        
        var page = BreakOutMenuPage.CreateInstance();
        page.ShowInstance(task);
    }

    public static void Hide()
    {
        if (Instance == null) return;

        Instance.Close();
    }

    private void ShowInstance(Task task)
    {
        pauseAreaTrigger.raycastTarget = false;
        Open();
        Initialize(task);
    }

    /// <summary>
    /// Acts as a toggle: a press during a replay stops it and resumes play, otherwise the ball is
    /// hidden and the note range is played again.
    /// </summary>
    public void OnReplayNotes()
    {
        // If clicked while listening, stop following
        if (currentState == MiniGameState.PlaySounds && activeListenCoroutine != null)
        {
            currentState = MiniGameState.Normal;
            buttonReplay.SetToListen();
            StopCoroutine(activeListenCoroutine);
            activeListenCoroutine = null;
            NoteRange.EndHighlight();
            Paddle.FinishIntro();

            // Resume playing
            if (Playing)
            {
                Ball.gameObject.SetActive(true);
                Ball.ReleaseBall();
            }
        }
        else
        {
            Ball.Pause();
            Ball.gameObject.SetActive(false);
            currentState = MiniGameState.PlaySounds;
            buttonReplay.SetToListening();
            // Starts from NoteRange.LowestNote and walks NoteRange.Steps as intervals, one note
            // per NoteDuration.
            activeListenCoroutine = StartCoroutine(PlayMidiNotes(NoteRange.LowestNote, NoteRange.Steps, NoteDuration));
        }
    }

    protected override void Initialize(Task task)
    {
        base.Initialize(task);

        // OnDestroy removes these same four handlers.
        Ball.OnBallOutOfScreen += OnPlayerFail;
        Ball.OnBlockHit += OnBlockHit;
        Ball.OnBallInstruction += OnShowInstruction;
        Ball.OnNoBallInstruction += OnHideInstruction;

        objectNames.Clear();
        Paddle.AddObjectNameToDictionary(ref objectNames);
        Walls.AddObjectNameToDictionary(ref objectNames);
        Blocks.AddObjectNameToDictionary(ref objectNames);

        Ball.Initialize(objectNames);

        InitializeGame();
    }

    private void InitializeGame()
    {
        VoiceMagnet.ClearMagnet();

        // Initialize game variables
        Playing = true;
        // The tutorial runs when it has not been completed, and also always in development mode.
        currentState = GlobalVariables.BreakTheNotesTutorialDone.Value && !GlobalVariables.DevelopmentMode ? MiniGameState.StartSequence : MiniGameState.Tutorial;
        lifes = 3;
        Score.UpdateLifes(lifes);
        Score.Reset();

        // The play rect sits at the origin with the play area's width and height, which Blocks
        // uses to lay out the grid.
        Rect playRect = new Rect(
            new Vector2(0, 0),
            new Vector2(PlayArea.GetComponent<RectTransform>().rect.width, PlayArea.GetComponent<RectTransform>().rect.height)
        );
        playAreaHeight = PlayArea.GetComponent<RectTransform>().rect.height;

        // Create level and gameobjects
        Blocks.Initialize(playRect);
        VoiceMagnet.Initialize(EvaluationRunner);
        Paddle.Initialize(playAreaHeight);
        NoteRange.Initialize(playAreaHeight);

        pauseAreaTrigger.raycastTarget = true;

        if (currentState == MiniGameState.Tutorial)
        {
            ShowBreakOutTutorial();
        }
        else
        {
            // The intro message's callback starts the level once the player dismisses it.
            VoiceMinigameMessageMenuPage.ShowMessage(IntroText, BeginStartSequence);
        }
    }

    protected override void OnDestroy()
    {
        DisposeSynth();
        VoiceMagnet.DeInitialize();
        Blocks.ClearBlocks();
        Ball.OnBlockHit -= OnBlockHit;
        Ball.OnBallOutOfScreen -= OnPlayerFail;
        Ball.OnBallInstruction -= OnShowInstruction;
        Ball.OnNoBallInstruction -= OnHideInstruction;
        base.OnDestroy();
    }

    public void ToggleMagneticMovement()
    {
        Paddle.MagneticMovement = !Paddle.MagneticMovement;
        MagnetButton.color = Paddle.MagneticMovement ? Colors.Green : Colors.Grey6;
    }

    /// <summary>
    /// Reached from the intro message, the tutorial's completion callback or Skip; coming from the
    /// tutorial it drops the tutorial reference and stops the paddle glow before building the
    /// level.
    /// </summary>
    private void BeginStartSequence()
    {
        if (currentState == MiniGameState.Tutorial)
        {
            tutorial = null;
            Paddle.TutorialStepStopGlow();
        }

        Score.gameObject.SetActive(true);
        currentState = MiniGameState.StartSequence;
        CreateLevel();
    }

    private void ShowBreakOutTutorial()
    {
        GuideStepsContent guide = guideHelper.AttachGuideToMenuPageWithoutSteps(this);
        guide.DisableBlockers();

        // The synth is set up with a voice instrument before the tutorial is built, because the
        // tutorial receives it.
        InitializeSynth(null, MidiUtilities.MidiInstrument.voice_oohs, false);

        tutorial = new BreakOutTutorial(guide, EvaluationRunner, NoteRange, Paddle, Ball, VoiceMagnet, Score, synth, BeginStartSequence);
        GuideHelper.ShowTutorialStepsOnGuide(guide, tutorial, GuidePopup.GuidePopupType.LargeText);

        GuideStepsContent newGuide = GetComponentInChildren<GuideStepsContent>();

        // Placing the guide one sibling index before Buttons draws it beneath the page buttons.
        newGuide.transform.SetSiblingIndex(Buttons.transform.GetSiblingIndex() - 1);
    }

    private void OnPlayerFail()
    {
        // Restarting holds until ShowButtonReplay sets Normal again; with 3 lives the third lost
        // ball reaches 0 and ends the game.
        currentState = MiniGameState.Restarting;
        buttonReplay.Hide();
        lifes--;
        Score.UpdateLifes(lifes);

        if (lifes <= 0)
        {
            FinishGame();
        }
        else
        {
            Ball.Reset();
            Ball.Pause();
            Invoke(nameof(ShowButtonReplay), BallRespawnReleaseDelay);
        }
    }

    private void OnShowInstruction(float y, bool goUp)
    {
        Paddle.ShowInstruction(y, goUp);
    }

    private void OnHideInstruction()
    {
        Paddle.HideInstruction();
    }

    /// <summary>
    /// Called by name through Invoke after BallRespawnReleaseDelay, so renaming it needs the nameof
    /// references kept in step.
    /// </summary>
    private void ShowButtonReplay()
    {
        buttonReplay.SetToListen();
        currentState = MiniGameState.Normal;
        Ball.ReleaseBall();
    }

    private void OnBlockHit(BreakOutBlock block)
    {
        Score.AddPoint();
        // The block goes back to the pool before the count check, so the count already excludes it
        // and the last hit ends the game.
        Blocks.ReturnBlockToPool(block);
        destroyedBlocks++;

        // Stop game when all blocks destroyed
        if (Blocks.GetBlockCount() == 0)
        {
            FinishGame();
        }
    }

    /// <summary>
    /// Returns {completion, stars}; completion is always 1 and stars run 0 to 4 by quarters of the
    /// total, with the top star at 3.5 quarters. For 16 blocks step is 4: 0-3 destroyed give 0, 4-7
    /// give 1, 8-11 give 2, 12-13 give 3 and 14-16 give 4. With BlocksTotal 0 step is 0 and the
    /// result is 4 stars.
    /// </summary>
    private int[] CalculateCompletionAndStars()
    {
        int[] result = new int[2];

        int initialBlocksCount = Blocks.BlocksTotal;
        int remainingBlocks = Blocks.GetBlockCount();
        int destroyedBlocks = initialBlocksCount - remainingBlocks;
        float step = (initialBlocksCount / 4.0f);

        if (destroyedBlocks < step)
        {
            result[0] = 1;
            result[1] = 0;
        }
        else if (destroyedBlocks < step * 2)
        {
            result[0] = 1;
            result[1] = 1;
        }
        else if (destroyedBlocks < step * 3)
        {
            result[0] = 1;
            result[1] = 2;
        }
        else if (destroyedBlocks < (step * 3) + (step / 2))
        {
            result[0] = 1;
            result[1] = 3;
        }
        else
        {
            result[0] = 1;
            result[1] = 4;
        }

        return result;
    }

    protected override void FinishGame()
    {
        int[] result = CalculateCompletionAndStars();

        // Update finished task and success menupage
        task.Finish(result[0], result[1], true, true, false);

        if (GuidedMissionMenuPage.Visible.Value)
        {
            GuidedMissionMenuPage.Instance.TaskRecentlyCompleted = true;
        }

        // The success page is shown before base.FinishGame and Close run, so it opens while this
        // page still exists.
        data.Score = Score.TotalScore;
        BreakOutSuccessMenuPage.Show(task, Score.TotalScore);
        base.FinishGame();
        PauseMenuPage.Hide();
        Close();
    }

    private void NewLevel()
    {
        // Unity's null check also catches destroyed components, so a torn-down page skips
        // rebuilding.
        if (Ball == null || Paddle == null)
            return;

        destroyedBlocks = 0;
        Blocks.ClearBlocks();

        CreateNewRandomLevel();
    }

    private void CreateNewRandomLevel()
    {
        Score.Reset();

        // Integer Random.Range excludes its maximum, so this gives a 3 or 4 by 3 or 4 grid, 9 to
        // 16 blocks.
        numRows = Random.Range(3, 5); // max(5 -1)
        numCols = Random.Range(3, 5); // max(5 -1)

        // 0 or 1 with equal odds picks a High or Low level.
        MusicalNoteType noteDirection = Random.Range(0, 2) == 1 ? MusicalNoteType.High : MusicalNoteType.Low;

        // Notes must appear inside screen, if direction is High, only allow going down, vice versa
        int stepCount = 0;
        int startOctave = 0;

        // 3 or 4 steps, so the level plays 3 or 4 notes.
        int stepSizeCount = Random.Range(3, 5); // max(5 - 1)
        int[] stepSize = new int[stepSizeCount];

        // A Low level opens with 0 or 1, a High level with -2 or -1.
        stepSize[0] = noteDirection == MusicalNoteType.Low ? Random.Range(0, 2) : Random.Range(-2, 0);

        // The rest is random
        for (int stepIndex = 1; stepIndex < stepSize.Length; stepIndex++)
        {
            // Random.Range(1, 2) always gives 1 and Random.Range(-2, -1) always gives -2, so Low
            // levels climb by 1 and High levels fall by 2; a Low level with 4 steps might be {1,
            // 1, 1, 1}.
            stepSize[stepIndex] = noteDirection == MusicalNoteType.Low ? Random.Range(1, 2) : Random.Range(-2, -1);
        }

        // stepCount and startOctave come back by ref from NoteRange; stepCount is later the start
        // value PlayMidiNotes counts from.
        NoteRange.GetNoteRange(noteDirection, stepSize, ref stepCount, ref startOctave);

        // Generate requirements list and setup game
        InitializeSynth(new[] { NoteRange.LowestNote, NoteRange.HighestNote });

        // Update note labels
        NoteRange.UpdateNoteRangeLabels();
        VoiceMagnet.SetNoteRange(stepCount, startOctave);
        VoiceMagnet.SetMidiValuesAndPositions(NoteRange.RealSteps, CalculateNotesPosition());

        Paddle.SetVisibleNotesAmount(NoteRange.RealSteps.Count);
        Paddle.FadeIn();

        // Stored before starting so Pause can tell the intro is still running.
        startAnimationCoroutine = StartTextsAnimation(stepCount, stepSize);
        StartCoroutine(startAnimationCoroutine);
    }

    private void CreateLevel()
    {
        Score.Reset();

        BreakOutGameData data = (BreakOutGameData)task.GameData;
        // Zero rows in the task data means no authored level, so a random one is built instead.
        if (data.NumRows == 0)
        {
            CreateNewRandomLevel();
            return;
        }

        numRows = data.NumRows;
        numCols = data.NumCols;

        int startStep = 0;
        int startOctave = 0;

        NoteRange.GetNoteRange(data.VoiceRangeFrom, data.Steps.ToArray(), ref startStep, ref startOctave);

        // Generate requirements list and setup game
        InitializeSynth(new[] { NoteRange.LowestNote, NoteRange.HighestNote});

        // Update note labels
        NoteRange.UpdateNoteRangeLabels();
        VoiceMagnet.SetNoteRange(startStep, startOctave);
        VoiceMagnet.SetMidiValuesAndPositions(NoteRange.RealSteps, CalculateNotesPosition());

        Paddle.SetVisibleNotesAmount(NoteRange.RealSteps.Count);
        Paddle.FadeIn();

        startAnimationCoroutine = StartTextsAnimation(startStep, data.Steps.ToArray());
        StartCoroutine(startAnimationCoroutine);
    }

    private int numRows;
    private int numCols;

    /// <summary>
    /// One y position per real step, in the same order the magnet maps MIDI values to positions.
    /// </summary>
    private float[] CalculateNotesPosition()
    {
        float[] yPositions = new float[NoteRange.RealSteps.Count];

        for (int i = 0; i < yPositions.Length; i++)
        {
            yPositions[i] = NoteRange.GetNoteYPos(i);
        }

        return yPositions;
    }

    private IEnumerator startAnimationCoroutine;
    /// <summary>
    /// For 4 steps the timeline is 0.75 s delay, 4 s of notes, 2 s of block spawning, 1.5 s Ready,
    /// 1.5 s Go and 0.5 s before release, 10.25 s in all. The octave parameter is the start value
    /// for PlayMidiNotes.
    /// </summary>
    private IEnumerator StartTextsAnimation(int octave, int[] steps)
    {
        // Animation delay
        yield return new WaitForSeconds(0.75f);

        // Play midi notes
        playMidiCoroutine = PlayMidiNotes(octave, steps, NoteDuration);
        StartCoroutine(playMidiCoroutine);
        yield return new WaitForSeconds(NoteDuration * steps.Length);

        // Create blocks
        float spawnDelay = 2f / (numRows * numCols);
        Blocks.CreateBlocks(numRows, numCols, spawnDelay);
        yield return new WaitForSeconds(MaxTimeForDelay);

        // Text ready
        readyText.transform.localScale = Vector3.one;
        TransformExtensions.ShakeRotation(readyText, 30);
        readyText.gameObject.SetActive(true);
        // Each text grows to 2.5 times and rotates over the full time while fading in over the
        // first half and out over the second.
        readyText.transform.DOScaleX(2.5f, IntroAnimationTime);
        readyText.transform.DOScaleY(2.5f, IntroAnimationTime);
        Text readyTtxt = readyText.GetComponent<Text>();
        readyTtxt.DOFade(1, (IntroAnimationTime / 2));
        readyText.transform.DOLocalRotate(new Vector3(0, 0, -30), IntroAnimationTime);
        yield return new WaitForSeconds((IntroAnimationTime / 2));
        readyTtxt.DOFade(0, (IntroAnimationTime / 2));
        yield return new WaitForSeconds((IntroAnimationTime / 2));

        // Text Go
        readyText.gameObject.SetActive(false);
        goText.localScale = Vector3.one;
        TransformExtensions.ShakeRotation(goText, -30);
        goText.gameObject.SetActive(true);
        goText.DOScaleX(2.5f, IntroAnimationTime);
        goText.DOScaleY(2.5f, IntroAnimationTime);
        goText.DOLocalRotate(new Vector3(0, 0, 30), IntroAnimationTime);
        Text goTextTxt = goText.GetComponent<Text>();
        goTextTxt.DOFade(1, (IntroAnimationTime / 2));
        yield return new WaitForSeconds((IntroAnimationTime / 2));
        goTextTxt.DOFade(0, (IntroAnimationTime / 2));
        yield return new WaitForSeconds((IntroAnimationTime / 2));

        goText.gameObject.SetActive(false);

        // Enable game
        Ball.gameObject.SetActive(true);
        Ball.Reset();
        Ball.Pause();

        yield return new WaitForSeconds(BallStartReleaseDelay);
        Ball.ReleaseBall();
        buttonReplay.SetToListen();

        // Reset variables
        currentState = MiniGameState.Normal;
        pauseAreaTrigger.raycastTarget = true;

        // Cleared so a later Pause no longer treats the intro as running.
        startAnimationCoroutine = null;
    }

    private IEnumerator playMidiCoroutine;
    /// <summary>
    /// The first step is never added: start 60 with steps {x, 2, 2} plays 60, 62, 64. Logs an error
    /// and plays nothing without a synth.
    /// </summary>
    private IEnumerator PlayMidiNotes(int octave, int[] steps, float duration)
    {
        if (synth == null)
        {
            Debug.LogError("Could not play midi note. Synthethizer is not initialized.");
            yield break;
        }

        // Start highlight effect and start paddle animation
        Paddle.StartIntro();
        NoteRange.StartHighlight();

        int noteInSteps = octave;
        for (int i = 0; i < steps.Length; i++)
        {
            // Calculate midi value
            if (i > 0)
            {
                noteInSteps += steps[i];
            }

            synth.PlayMidiNote(noteInSteps, System.TimeSpan.FromSeconds(0), System.TimeSpan.FromSeconds(duration), 1f);

            // Highlight note and move paddle animation
            NoteRange.HighlightNote(i, duration);
            Paddle.MoveIntroAnimation(NoteRange.GetNoteYPos(i), duration);

            yield return new WaitForSeconds(duration);
        }

        // End highlight effect
        NoteRange.EndHighlight();
        Paddle.FinishIntro();

        // During the start sequence StartTextsAnimation sets the replay button itself after the
        // ball is released.
        if (currentState != MiniGameState.StartSequence)
        {
            buttonReplay.SetToListen();
        }

        // If was playing notes on reset, continue playing
        if (currentState == MiniGameState.PlaySounds)
        {
            currentState = MiniGameState.Normal;

            if (Playing)
            {
                Ball.gameObject.SetActive(true);
                Ball.ReleaseBall();
            }
        }

        playMidiCoroutine = null;
    }

    /// <summary>
    /// Builds the end state of StartTextsAnimation at once: texts hidden, blocks created quickly,
    /// ball reset and released, state Normal.
    /// </summary>
    private void DirectLevelInitialization()
    {
        EvaluationRunner.PauseEvaluation = false;
        NoteRange.EndHighlight();
        Paddle.FinishIntro();

        startAnimationCoroutine = null;

        readyText.gameObject.SetActive(false);
        goText.gameObject.SetActive(false);

        Text readyTtxt = readyText.GetComponent<Text>();
        // A zero-length fade sets the texts fully transparent at once, so a later intro starts its
        // fade-in from hidden.
        readyTtxt.DOFade(0, (0));

        Text goTextTxt = goText.GetComponent<Text>();
        goTextTxt.DOFade(0, (0));

        // Create blocks
        float spawnDelay = 0.4f / (numRows * numCols);

        Blocks.FastCreateBlocks(numRows, numCols, spawnDelay);

        // Enable game
        Ball.gameObject.SetActive(true);
        Ball.Reset();
        Ball.Pause();

        buttonReplay.SetToListen();

        // Reset variables
        currentState = MiniGameState.Normal;
        pauseAreaTrigger.raycastTarget = true;

        Ball.ReleaseBall();
    }

    /// <summary>
    /// The device back button opens the pause flow instead of closing the page.
    /// </summary>
    public override void OnBackPressed()
    {
        pauseTrigger.OnPauseActionTriggered();
    }
}
