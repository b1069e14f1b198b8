/*
 * Runs one ear-training puzzle level. SetData links nodes, connections and notes into the UI, and
 * the first Show builds two state machines. After that, the play button drives a step loop that
 * spreads activation outward from the start node along outgoing connections. The game machine
 * moves Initializing to Idle to Playing, then back to Idle or on to Complete. Entering Playing
 * starts the solution machine, which cycles ActivateConnections, ActivateTargets and
 * EvaluateConditions until no node or connection remains; its Idle state then ends the try. Goal
 * nodes report through GoalReached, and played notes use a lazily created synth and pooled glow
 * effects.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class EarPuzzleLevel : MonoBehaviour
{
    /// <summary>
    /// Top-level phases of the level; Invalid is never added to GameFSM here.
    /// </summary>
    public enum GameState
    {
        Invalid = -1,
        Initializing,
        Idle,
        Playing,
        Complete
    }

    public enum GameEvent
    {
        Initialized, 
        PlayButtonPressed,
        SolutionEnded,
        PuzzleComplete,
        Reset
    }

    /// <summary>
    /// Steps of one try; each pass through the three active states advances activation by one hop.
    /// </summary>
    public enum SolutionState
    {
        Idle,
        ActivateConnections,
        ActivateTargets,
        EvaluateConditions
    }

    public enum SolutionEvent
    {
        TrySolution,
        ConnectionsAnimated,
        AllTargetsActivated,
        ConditionsChecked,
        NoMoreNodesOrConnections,
        Reset
    }

    private const float TimeBetweenNoteAnimations = .25f;
    private const float TimeBeforeFirstLevelAppearing = .35f;
    /// <summary>
    /// Added per second to the fill progress, so a connection line fills in about 0.5 s.
    /// </summary>
    private const float StepAnimationSpeed = 2f;
    private const float WaitTimeBetweenSteps = .1f;
    private const float PlayDuration = 1f;
    /// <summary>
    /// Compared against Random.value, so the voiceover plays on roughly one completion in five.
    /// </summary>
    private const float ChanceForGreatVoiceover = 0.2f;

    private List<EarPuzzleNote> notes;
    private List<EarPuzzleConnection> connections;
    private List<EarPuzzleNode> nodes;

    public EarPuzzleConnection[] LevelConnection;

    public string LevelName;

    public GlowWaveEffect NoteEffectPrefab;

    public CanvasGroup CanvasGroup;

    public EarPuzzleLevelGrid NodeGrid;

    public RectTransform NoteEffectContainer;
    public RectTransform ConnectionContainer;
    public RectTransform NoteContainer;

    public Text TriesCounter;

    public EarPuzzleFeedback Feedback;

    private IEnumerator levelAnimationRoutine;

    private Pool<GlowWaveEffect> notePlayEffectPool;
    private List<GlowWaveEffect> playingEffects;

    /// <summary>
    /// numberOfTries counts play presses since InitializeLevel, goalCount is fixed at
    /// initialization, and goalsReached is cleared at the start of each try.
    /// </summary>
    private int numberOfTries;
    private int goalCount;
    private int goalsReached;

    /// <summary>
    /// Index of the next note whose startup animation has not yet been started.
    /// </summary>
    private int noteAnimationsPlayed;

    /// <summary>
    /// Lets the success sound play once even when several goals are reached together; a delayed
    /// callback clears it.
    /// </summary>
    private bool goalSFXPlayedThisFrame;

    private EarPuzzleLevelData levelData;

    /// <summary>
    /// activeNodes is the frontier the current step spreads from; activeConnections are the
    /// connections leaving that frontier.
    /// </summary>
    private List<EarPuzzleNode> activeNodes;
    private List<EarPuzzleConnection> activeConnections;

    private ISynth synth;

    // Solution state machine
    private FiniteStateMachine<SolutionState, SolutionEvent> solutionLoopFSM;

    public FiniteStateMachine<GameState, GameEvent> GameFSM;

    public EarPuzzleLevelState LevelState;

    /// <summary>
    /// Links the graph by id. Every connection Source and every note Slot must match a node in
    /// nodes, or the null result throws when used. A missing Target only leaves TargetNode null,
    /// which later steps skip. The object is deactivated at the end until Show turns it on.
    /// </summary>
    public void SetData(EarPuzzleLevelData data, List<EarPuzzleNote> notes, List<EarPuzzleConnection> connections, List<EarPuzzleNode> nodes)
    {
        this.notes = notes;
        this.connections = connections;
        this.nodes = nodes;
        levelData = data;

        LevelName = levelData.Name;

        NodeGrid.AddNodes(nodes);

        foreach(EarPuzzleConnection connection in connections)
        {
            // Linear Find for each connection, so the cost grows with connections times nodes.
            EarPuzzleNode sourceNode = nodes.Find(x => x.NodeData.Id == connection.ConnectionData.Source);
            EarPuzzleNode targetNode = nodes.Find(x => x.NodeData.Id == connection.ConnectionData.Target);

            sourceNode.OutgoingConnections.Add(connection);
            connection.SourceNode = sourceNode;
            connection.TargetNode = targetNode;

            connection.RectTransform.SetParent(ConnectionContainer);
            connection.RectTransform.localScale = Vector3.one;
        }

        foreach(EarPuzzleNote note in notes)
        {
            //The Node of the note related to its sot
            EarPuzzleSlot correspondingNode = nodes.Find(x => x is EarPuzzleSlot && x.NodeData.Id == note.NoteData.Slot) as EarPuzzleSlot;

            //Setting the starting node
            correspondingNode.ActiveNote = note;
            note.ActiveSlot = correspondingNode;

            note.RectTransform.SetParent(NoteContainer);
            note.RectTransform.localScale = Vector3.one;
            // Screen.width / 2 is integer division, so an odd width rounds down; for example,
            // width 1081 gives 540 plus the note's rect width.
            note.RectTransform.position = new Vector3(Screen.width / 2 + note.RectTransform.rect.width,
                Screen.height / 2 + note.RectTransform.rect.height, 0f);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs while GameFSM is null or still Initializing. Components are initialized before the
    /// machines are built. The final Initialized event enters Idle and runs OnGameIdleState, which
    /// needs a start node to exist.
    /// </summary>
    void InitializeLevel()
    {
        //Init all nodes
        foreach (EarPuzzleNode node in nodes)
        {
            node.Initialize(this);
        }

        foreach (EarPuzzleConnection connection in connections)
        {
            connection.Initialize(this);
        }

        foreach (EarPuzzleNote note in notes)
        {
            note.Initialize(this);
        }

		// Set up the first Animation for the notes 
		noteAnimationsPlayed = 0;

        //Redone knowing that the note animations now have their own timers
        PlayStartupNoteAnimations();

        // The pool builds new effects on demand through CreateNotePlayEffect.
        notePlayEffectPool = new Pool<GlowWaveEffect>(CreateNotePlayEffect, 0, 0);
        playingEffects = new List<GlowWaveEffect>();

        goalCount = nodes.FindAll(x => x is EarPuzzleGoal).Count;

		numberOfTries = 0;
        UpdateTriesText();
        // Moves the counter's parent onto the start node after a delay rather than immediately.
        this.SafelyStartDelayedCoroutine(1, SetupTriesTextPosition);

        GameFSM = new FiniteStateMachine<GameState, GameEvent>();

        // Initializing is the initial state and has no callbacks. No transition in this table
        // leaves Complete.
        GameFSM.AddState(GameState.Initializing, null, null, true);
        GameFSM.AddState(GameState.Idle, OnGameIdleState);
        GameFSM.AddState(GameState.Playing, OnGamePlayingState);
        GameFSM.AddState(GameState.Complete, OnGameCompleteState);

        GameFSM.AddTransition(GameState.Initializing, GameEvent.Initialized, GameState.Idle);
        GameFSM.AddTransition(GameState.Idle, GameEvent.PlayButtonPressed, GameState.Playing);
        GameFSM.AddTransition(GameState.Playing, GameEvent.SolutionEnded, GameState.Idle);
        GameFSM.AddTransition(GameState.Playing, GameEvent.PuzzleComplete, GameState.Complete);
        GameFSM.AddTransition(GameState.Playing, GameEvent.Reset, GameState.Idle);

        solutionLoopFSM = new FiniteStateMachine<SolutionState, SolutionEvent>();

        solutionLoopFSM.AddState(SolutionState.Idle, OnSolutionIdleState, null, true);
        solutionLoopFSM.AddState(SolutionState.ActivateConnections, OnSolutionActivateConnectionsState);
        solutionLoopFSM.AddState(SolutionState.ActivateTargets, OnSolutionActivateTargetsState);
        solutionLoopFSM.AddState(SolutionState.EvaluateConditions, OnSolutionEvaluateConditionsState);

        solutionLoopFSM.AddTransition(SolutionState.Idle, SolutionEvent.TrySolution, SolutionState.ActivateConnections);
        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionEvent.ConnectionsAnimated, SolutionState.ActivateTargets);
        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionEvent.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionEvent.Reset, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionEvent.AllTargetsActivated, SolutionState.EvaluateConditions);
        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionEvent.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionEvent.Reset, SolutionState.Idle);
        // Looping back to ActivateConnections makes each pass one hop from the new frontier.
        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionEvent.ConditionsChecked, SolutionState.ActivateConnections);
        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionEvent.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionEvent.Reset, SolutionState.Idle);

        GameFSM.DoTransition(GameEvent.Initialized);
    }

	/// <summary>
	/// Chains the startup animations: each note gets this method as its completion callback. With
	/// three notes, the first call starts note 0 and sets the index to 1, and note 0 finishing
	/// starts note 1, and so on. With zero notes nothing happens.
	/// </summary>
	private void PlayStartupNoteAnimations()
	{
		if(noteAnimationsPlayed < notes.Count)
		{
            notes[noteAnimationsPlayed].InitializeAnimation(PlayStartupNoteAnimations);
			noteAnimationsPlayed++;
		}

	}

    /// <summary>
    /// Requires an EarPuzzleStart node; with none, startNode is null and the next line throws.
    /// </summary>
    void SetupTriesTextPosition()
    {
        EarPuzzleNode startNode = nodes.Find(x => x is EarPuzzleStart);
        TriesCounter.transform.parent.position = startNode.transform.position;
    }

    /// <summary>
    /// Shows nothing before the first try, then "Tries:1", "Tries:2" and so on.
    /// </summary>
    void UpdateTriesText()
    {
        if (numberOfTries == 0)
        {
            TriesCounter.text = string.Empty;
        }
        else
        {
            TriesCounter.text = "Tries:" + numberOfTries;
        }
    }

    /// <summary>
    /// Restarts the fade-in from alpha 0. The first show initializes the level; later shows send
    /// SolutionEnded and Reset before every component is reset and all effects are cleared.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        CanvasGroup.alpha = 0f;

        if (levelAnimationRoutine != null)
        {
            StopCoroutine(levelAnimationRoutine);
        }

        levelAnimationRoutine = ShowLevelAnimationRoutine();
        StartCoroutine(levelAnimationRoutine);

        if (GameFSM == null || GameFSM.ActiveState == GameState.Initializing)
        {
            InitializeLevel();
        }
        else
        {
            // SolutionEnded is defined only from Playing, and Reset only from the three active
            // solution states.
            GameFSM.DoTransition(GameEvent.SolutionEnded);
            solutionLoopFSM.DoTransition(SolutionEvent.Reset);
        }

        ResetAllComponents();
        ClearAllWaveEffects();
    }

    #region GameFSM

    /// <summary>
    /// Shows the skip button once the try count reaches the level's limit; a Tries value of 0 or
    /// less means no limit. For example, with Tries 3, the third try ending gives 3 &gt;= 3.
    /// </summary>
    void OnGameIdleState()
    {
        if (numberOfTries >= levelData.Tries && levelData.Tries > 0)
        {
            MenuPage<EarPuzzleMenuPage>.Instance.ShowSkipButton(true);
        }

        // FirstOrDefault returns null without a start node, and the next line would then throw.
        EarPuzzleStart startingNode = nodes.OfType<EarPuzzleStart>().FirstOrDefault();

        startingNode.State = EarPuzzleStart.ButtonState.Idle;
    }

    /// <summary>
    /// Starts one try: counts it, clears reached goals, prepares every component, and seeds the
    /// frontier with the start node. Without a start node it returns and the game stays in Playing.
    /// </summary>
    void OnGamePlayingState()
    {
        numberOfTries++;
        goalsReached = 0;

        UpdateTriesText();

        PrepareAllComponents();

        activeNodes = new List<EarPuzzleNode>();

        EarPuzzleStart startingNode = nodes.Find(x => x is EarPuzzleStart) as EarPuzzleStart;
        if(startingNode == null)
        {
            return;
        }

        startingNode.State = EarPuzzleStart.ButtonState.Pressed;

        activeNodes.Add(startingNode);

        solutionLoopFSM.DoTransition(SolutionEvent.TrySolution);
    }

    void OnGameCompleteState()
    {
        EarPuzzleStart startingNode = nodes.OfType<EarPuzzleStart>().FirstOrDefault();
        startingNode.State = EarPuzzleStart.ButtonState.Pressed;

        MenuPage<EarPuzzleMenuPage>.Instance.LevelWasCompleted();
    }

    #endregion

    #region Solution

    /// <summary>
    /// Entering solution Idle ends the try, moving the game from Playing back to Idle. If
    /// GoalReached has already moved it to Complete, no transition matches.
    /// </summary>
    void OnSolutionIdleState()
    {
        GameFSM.DoTransition(GameEvent.SolutionEnded);
    }

    /// <summary>
    /// Collects and activates every outgoing connection of the frontier, skipping null entries. A
    /// node reached by two passing connections appears twice in the frontier, so its connections
    /// are listed and activated twice. The next transition comes from the end of the animation
    /// coroutine.
    /// </summary>
    void OnSolutionActivateConnectionsState()
    {
        if (activeNodes.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionEvent.NoMoreNodesOrConnections);
            return;
        }

        activeConnections = new List<EarPuzzleConnection>();

        foreach (EarPuzzleNode activeNode in activeNodes)
        {
            foreach (EarPuzzleConnection connection in activeNode.OutgoingConnections)
            {
                if (connection != null)
                {
                    activeConnections.Add(connection);
                    connection.Activate();
                }
            }
        }

        // The routine is not stored, so it keeps running until its fill completes.
        StartCoroutine(AnimateConnectionsRoutine());
    }

    /// <summary>
    /// Activates the target of each active connection, skipping null targets, then moves on after
    /// WaitTimeBetweenSteps (0.1 s).
    /// </summary>
    void OnSolutionActivateTargetsState()
    {
        if (activeConnections.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionEvent.NoMoreNodesOrConnections);
            return;
        }

        foreach (EarPuzzleConnection connection in activeConnections)
        {
            if (connection.TargetNode != null)
            {
                connection.TargetNode.Activate();
            }
        }

        StartCoroutine(WaitAndDoTransition(SolutionEvent.AllTargetsActivated));
    }

    /// <summary>
    /// Builds the next frontier from the connections whose condition passes. For example, two
    /// connections with one passing give a one-node frontier. If none pass, the frontier is empty
    /// and the next ActivateConnections ends the loop.
    /// </summary>
    void OnSolutionEvaluateConditionsState()
    {
        if (activeConnections.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionEvent.NoMoreNodesOrConnections);
            return;
        }

        activeNodes = new List<EarPuzzleNode>();

        foreach (EarPuzzleConnection connection in activeConnections)
        {
            if (connection.EvaluateCondition())
            {
                activeNodes.Add(connection.TargetNode);
            }
        }

        solutionLoopFSM.DoTransition(SolutionEvent.ConditionsChecked);
    }

    #endregion

    /// <summary>
    /// Acts only on an active object: clears effects and notes, then fades alpha from 1 to 0 before
    /// deactivating.
    /// </summary>
    public void Hide()
    {
        if (gameObject.activeSelf)
        {
            ClearAllWaveEffects();
            ClearAllNotes();
            CanvasGroup.alpha = 1f;
			if (levelAnimationRoutine != null)
			{
				StopCoroutine(levelAnimationRoutine);
			}

            levelAnimationRoutine = HideLevelAnimationRoutine();
            StartCoroutine(levelAnimationRoutine);
		}
    }

    private void OnDestroy()
    {
        Disposable.SafeDispose(ref synth);
    }

    public void OnPlayButtonPressed()
    {
        GameFSM.DoTransition(GameEvent.PlayButtonPressed);
    }

    IEnumerator WaitAndDoTransition(SolutionEvent solutionEvent)
    {
        yield return new WaitForSeconds(WaitTimeBetweenSteps);

        solutionLoopFSM.DoTransition(solutionEvent);
    }

    /// <summary>
    /// At 60 fps, smoothDeltaTime of about 0.0167 times 2 adds about 0.033 per frame, so the fill
    /// takes around 30 frames. The clamp makes the last frame's fill exactly 1.
    /// </summary>
    IEnumerator AnimateConnectionsRoutine()
    {
        float progress = 0f;

        while (progress < 1f)
        {
            progress += Time.smoothDeltaTime * StepAnimationSpeed;
            progress = Mathf.Clamp(progress, 0f, 1f);

            foreach (EarPuzzleConnection connection in activeConnections)
            {
                connection.ConnectionLineProgress.fillAmount = progress;
            }

            yield return null;
        }

        solutionLoopFSM.DoTransition(SolutionEvent.ConnectionsAnimated);
        yield break;
    }

    /// <summary>
    /// Fades the CanvasGroup found on this object from 0 to 1 at the same two-per-second rate.
    /// </summary>
    IEnumerator ShowLevelAnimationRoutine()
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        float animationProgress = 0f;

        while (animationProgress < 1f)
        {
            animationProgress += Time.smoothDeltaTime * 2f;
            animationProgress = Mathf.Clamp(animationProgress, 0f, 1f);

            cg.alpha = animationProgress;

            yield return null;
        }
    }

    /// <summary>
    /// Deactivation happens only when the fade finishes; if Show stops this routine midway, the
    /// object stays active.
    /// </summary>
    IEnumerator HideLevelAnimationRoutine()
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        float animationProgress = 0f;

        while (animationProgress < 1f)
        {
            animationProgress += Time.smoothDeltaTime * 2f;
            animationProgress = Mathf.Clamp(animationProgress, 0f, 1f);

            cg.alpha = 1 - animationProgress;

            yield return null;
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Chooses the synth instrument from the profile's current instrument; any instrument not
    /// listed falls back to guitar.
    /// </summary>
    private void InitializeSynth()
    {
        if (synth == null)
        {
            switch (ProfileManager.CurrentInstrument)
            {
                case Instrument.Piano:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticGrandPiano, 6);
                    break;
                case Instrument.Violin:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Violin, 6);
                    break;
                case Instrument.Cello:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Cello, 6);
                    break;
                default:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Guitar, 6);
                    break;
            }
        }        
    }

    /// <summary>
    /// Creates the synth on first use. If it is still null, neither sound nor wave effect is
    /// produced. A note starts at once and lasts PlayDuration seconds.
    /// </summary>
    public void PlayMidiNote(int midiNotePitch, Vector3 position, Color p_color)
    {
        if (synth == null)
        {
            InitializeSynth();
        }
        if (synth != null)
        {
            synth.PlayMidiNote(midiNotePitch, TimeSpan.Zero, TimeSpan.FromSeconds(PlayDuration), 1f);
            // The effect receives ReturnWaveEffect as its callback so it can give itself back to
            // the pool.
            GetWaveEffect().Initialize(ReturnWaveEffect, position, p_color);
        }
    }

    public void PrepareAllComponents()
    {
        foreach (EarPuzzleNode node in nodes)
        {
            node.Prepare();
        }

        foreach (EarPuzzleConnection connection in connections)
        {
            connection.Prepare();
        }

        foreach (EarPuzzleNote note in notes)
        {
            note.Prepare();
        }
    }

    public void ResetAllComponents()
    {
        foreach (EarPuzzleNode node in nodes)
        {
            node.Reset();
        }

        foreach (EarPuzzleConnection connection in connections)
        {
            connection.Reset();
        }

        foreach (EarPuzzleNote note in notes)
        {
            note.Reset();
        }
    }

    #region NotePlayEffects

    GlowWaveEffect CreateNotePlayEffect()
    {
        GlowWaveEffect effect = NoteEffectContainer.InstantiateAndPrepare(NoteEffectPrefab);

        return effect;
    }

    /// <summary>
    /// Does nothing before InitializeLevel. Each pass removes element 0 through ReturnWaveEffect,
    /// so the loop shrinks the list to empty.
    /// </summary>
    public void ClearAllWaveEffects()
    {
        if (playingEffects == null)
        {
            return;
        }

        while (playingEffects.Count > 0)
        {
            ReturnWaveEffect(playingEffects[0]);
        }
    }

    public void ClearAllNotes()
    {
        foreach (EarPuzzleNote note in notes)
        {
            note.Clear();
        }
    }

    /// <summary>
    /// Tracks every handed-out effect so ClearAllWaveEffects can reclaim it; the pool exists only
    /// after InitializeLevel.
    /// </summary>
    public GlowWaveEffect GetWaveEffect()
    {
        GlowWaveEffect effect = notePlayEffectPool.Get();

        playingEffects.Add(effect);

        return effect;
    }

    /// <summary>
    /// An effect missing from playingEffects is still stopped and returned to the pool.
    /// </summary>
    public void ReturnWaveEffect(GlowWaveEffect effect)
    {
        effect.Stop();
        playingEffects.Remove(effect);
        notePlayEffectPool.Return(effect);
    }

    #endregion

    /// <summary>
    /// Counts goals for this try. With goalCount 2, the second call reaches 2 &gt;= 2 and fires
    /// PuzzleComplete. Because the test is &gt;=, later calls fire it again, and Complete has no
    /// matching transition.
    /// </summary>
    public void GoalReached(Vector3 effectPosition, Color effectColor)
    {
        GetWaveEffect().Initialize(ReturnWaveEffect, effectPosition, effectColor);

        goalsReached++;

        if (goalsReached >= goalCount)
        {
            if (UnityEngine.Random.value <= ChanceForGreatVoiceover)
            {
                AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.VoiceOver_Great).Play(
                    PrivarenSettings.SoundEffectVolume);
            }

            GameFSM.DoTransition(GameEvent.PuzzleComplete);
        }

        // Only the first goal in a burst plays the success sound until the delayed reset clears
        // the flag.
        if(!goalSFXPlayedThisFrame)
        {
            AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.GenericSuccess).Play(
                PrivarenSettings.SoundEffectVolume);

            goalSFXPlayedThisFrame = true;
            this.SafelyStartDelayedCoroutine(1, () =>
            {
                goalSFXPlayedThisFrame = false;
            });
        }
    }

	/// <summary>
	/// Every note gets the same wait: 0.35 + 0.25 = 0.6 s when waiting for the level to appear,
	/// otherwise 0.25 s.
	/// </summary>
	public void SetNoteAnimationTimes(bool waitForFirstLevelAppear)
	{
		for( int i = 0; i < notes.Count; i ++)
		{
			float timeToWait = (waitForFirstLevelAppear)? TimeBeforeFirstLevelAppearing : 0f;

			timeToWait += TimeBetweenNoteAnimations;

			notes[i].TimeToWaitBeforeMoving = timeToWait;
		}
	}

    /// <summary>
    /// Passes the connection's type to the feedback display.
    /// </summary>
    public void ShowFailureFeedback(EarPuzzleConnection connection)
    {
        Feedback.Show(connection.ConnectionData.Type);
    }
}
