/*
 * Runs one ear-training puzzle level on a Unity canvas. SetData links the level's nodes,
 * connections and notes, then hides the level; Show fades it in and either builds it through
 * InitializeLevel or resets it. Two state machines drive play: pressing play moves the game
 * machine to Playing, which seeds the start node and starts the solution loop. The loop activates
 * outgoing connections, animates their fill, activates their targets and then keeps the targets
 * whose connection condition passes; this repeats until a step finds nothing to do and the attempt
 * returns to Idle. Goals report through GoalReached, and notes sound through a synth created on
 * first use, with pooled glow effects tracked until they are returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EarPuzzleLevel : MonoBehaviour
{
    /// <summary>
    /// Per-note stagger used by SetNoteAnimationTimes; the third note (i = 2) waits 0.35 + 2 * 0.25
    /// = 0.85 s when the level's appearance is awaited.
    /// </summary>
    private const float TimeBetweenNoteAnimations = 0.25f;
    private const float TimeBeforeFirstLevelAppearing = 0.35f;
    /// <summary>
    /// Multiplies smoothDeltaTime for the fades and the connection fill, so each of these runs from
    /// 0 to 1 in about half a second.
    /// </summary>
    private const float StepAnimationSpeed = 2.0f;
    private const float WaitTimeBetweenSteps = 0.1f;
    private const float PlayDuration = 1.0f;
    /// <summary>
    /// Compared with Random.value when the puzzle completes, so the extra voiceover plays on
    /// roughly one completion in five.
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

    private IEnumerator levelAnimationRoutine;

    private ObjectPool<GlowWaveEffect> notePlayEffectPool;
    private List<GlowWaveEffect> playingEffects;
    /// <summary>
    /// Incremented on every entry to Playing and compared with levelData.Tries in the Idle state.
    /// </summary>
    private int numberOfTries;
    /// <summary>
    /// Number of goal nodes, counted once in InitializeLevel; goalsReached is reset to zero at the
    /// start of each attempt.
    /// </summary>
    private int goalCount;
    private int goalsReached;
    /// <summary>
    /// Keeps the success sound to one play when several goals are reached close together; a delayed
    /// call clears it after one second.
    /// </summary>
    private bool goalSFXPlayedThisFrame;
    private LevelData levelData;
    /// <summary>
    /// Frontier of the solution loop: the start node at first, then the targets of connections
    /// whose condition passed.
    /// </summary>
    private List<EarPuzzleNode> activeNodes;
    /// <summary>
    /// Connections activated in the current step; the targets and conditions steps both read this
    /// list.
    /// </summary>
    private List<EarPuzzleConnection> activeConnections;


    /// <summary>
    /// Nodes go into the grid first, then each connection is resolved by id with Find, which
    /// returns the first node that matches. A missing Source id leaves sNode null and the Add call
    /// throws, while a missing Target only leaves TargetNode null, which the solution loop skips.
    /// </summary>
    public void SetData(LevelData levelData, List<EarPuzzleNote> notes, List<EarPuzzleConnection> connections, List<EarPuzzleNode> nodes)
    {
        this.notes = notes;
        this.connections = connections;
        this.nodes = nodes;
        this.levelData = levelData;
        LevelName = this.levelData.Name;
        foreach (var node in nodes)
        {
            NodeGrid.AddNode(node);
        }

        foreach (var connection in connections)
        {
            var sNode = nodes.Find(node => node.NodeData.Id == connection.ConnectionData.Source);
            var tNode = nodes.Find(node => node.NodeData.Id == connection.ConnectionData.Target);

            // Only the source node records the connection, because the solution loop walks
            // OutgoingConnections alone.
            sNode.OutgoingConnections.Add(connection);

            connection.SourceNode = sNode;
            connection.TargetNode = tNode;
            connection.RectTransform.SetParent(ConnectionContainer);
            connection.RectTransform.localScale = Vector3.one;
        }

        foreach (var note in notes)
        {
            // The slot must be an EarPuzzleSlot with the note's Slot id; if none exists, the
            // as-cast gives null and the next line throws.
            var slot = nodes.Find(switchNode => switchNode is EarPuzzleSlot && switchNode.NodeData.Id == note.NoteData.Slot) as EarPuzzleSlot;
            slot.ActiveNote = note;
            note.ActiveSlot = slot;
            note.RectTransform.SetParent(NoteContainer);
            note.RectTransform.localScale = Vector3.one;
            // Start position is random within the screen rectangle in pixel coordinates.
            note.RectTransform.position = new Vector3((UnityEngine.Random.value) * Screen.width, (UnityEngine.Random.value) * Screen.height, 0f);
        }

        // The level stays inactive until Show is called.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called from Show only while the game machine is missing or still Initializing. It passes
    /// this level to every component, sets up the effect pool, counts goals and builds both state
    /// machines.
    /// </summary>
    private void InitializeLevel()
    {
        foreach (var node in nodes)
        {
            node.Initialize(this);
        }

        foreach (var connection in connections)
        {
            connection.Initialize(this);
        }

        foreach (var note in notes)
        {
            note.Initialize(this);
        }

        // CreateNotePlayEffect is the pool's factory; it instantiates a prefab copy under
        // NoteEffectContainer.
        notePlayEffectPool = new ObjectPool<GlowWaveEffect>(CreateNotePlayEffect);
        playingEffects = new List<GlowWaveEffect>();

        goalCount = nodes.FindAll(node => node is EarPuzzleGoal).Count;
        numberOfTries = 0;
        UpdateTriesText();

        // Places the tries counter's parent at the start node's world position one second later.
        this.DelayedCall(1.0f, SetupTriesTextPosition);

        // Initializing has no entry callback; the other three states react on entry.
        GameFSM = new FSM<GameState, GameTransition>();
        GameFSM.AddState(GameState.Initializing, initialState: true);
        GameFSM.AddState(GameState.Idle, OnGameIdleState);
        GameFSM.AddState(GameState.Playing, OnGamePlayingState);
        GameFSM.AddState(GameState.Complete, OnGameCompleteState);

        GameFSM.AddTransition(GameState.Initializing, GameTransition.Initialized, GameState.Idle);
        GameFSM.AddTransition(GameState.Idle, GameTransition.PlayButtonPressed, GameState.Playing);
        GameFSM.AddTransition(GameState.Playing, GameTransition.SolutionEnded, GameState.Idle);
        GameFSM.AddTransition(GameState.Playing, GameTransition.PuzzleComplete, GameState.Complete);
        GameFSM.AddTransition(GameState.Playing, GameTransition.Reset, GameState.Idle);


        // The loop runs ActivateConnections, then ActivateTargets, then EvaluateConditions, and
        // back to ActivateConnections. From any of these steps, NoMoreNodesOrConnections or Reset
        // returns it to Idle, and Idle's callback ends the attempt in the game machine.
        solutionLoopFSM = new FSM<SolutionState, SolutionTransition>();
        solutionLoopFSM.AddState(SolutionState.Idle, OnSolutionIdleState, initialState: true);
        solutionLoopFSM.AddState(SolutionState.ActivateConnections, OnSolutionActivateConnectionsState);
        solutionLoopFSM.AddState(SolutionState.ActivateTargets, OnSolutionActivateTargetsState);
        solutionLoopFSM.AddState(SolutionState.EvaluateConditions, OnSolutionEvaluateConditionsState);

        solutionLoopFSM.AddTransition(SolutionState.Idle, SolutionTransition.TrySolution, SolutionState.ActivateConnections);

        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionTransition.ConnectionsAnimated, SolutionState.ActivateTargets);
        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionTransition.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.ActivateConnections, SolutionTransition.Reset, SolutionState.Idle);

        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionTransition.AllTargetsActivated, SolutionState.EvaluateConditions);
        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionTransition.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.ActivateTargets, SolutionTransition.Reset, SolutionState.Idle);

        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionTransition.ConditionsChecked, SolutionState.ActivateConnections);
        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionTransition.NoMoreNodesOrConnections, SolutionState.Idle);
        solutionLoopFSM.AddTransition(SolutionState.EvaluateConditions, SolutionTransition.Reset, SolutionState.Idle);

        // Runs last so both machines exist before OnGameIdleState executes.
        GameFSM.DoTransition(GameTransition.Initialized);
    }

    void SetupTriesTextPosition()
    {
        var startNode = nodes.Find(node => node is EarPuzzleStart);
        TriesCounter.transform.parent.position = startNode.transform.position;
    }

    void UpdateTriesText()
    {
        // Before the first attempt the counter is blank; after the first press it reads "Tries:1".
        if (numberOfTries == 0)
        {
            TriesCounter.text = string.Empty;
        }
        else
        {
            TriesCounter.text = "Tries:" + numberOfTries.ToString();
        }
    }

    /// <summary>
    /// The object is activated before the coroutine starts, because Unity cannot start coroutines
    /// on an inactive object. Stopping the previous routine cancels a fade-out that would otherwise
    /// deactivate the level once it finishes. ResetAllComponents runs on both the first show and
    /// later shows.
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
            // Moves a running attempt back to Idle and stops the solution loop.
            GameFSM.DoTransition(GameTransition.SolutionEnded);
            solutionLoopFSM.DoTransition(SolutionTransition.Reset);
        }

        ResetAllComponents();
    }

    void OnGameIdleState()
    {
        // A Tries value of 0 means no limit. With Tries = 3, the skip button appears when the game
        // returns to Idle after the third attempt.
        if (numberOfTries >= levelData.Tries && levelData.Tries > 0)
        {
            MenuPage<EarPuzzleMenuPage>.Instance.ShowSkipButton(true);
        }

        var startNode = nodes.OfType<EarPuzzleStart>().FirstOrDefault();
        // Returns the start node to Idle so it can be pressed again.
        startNode.State = EarPuzzleStart.StartState.Idle;
    }

    /// <summary>
    /// Each attempt counts one try, clears the goal count, prepares every component and seeds the
    /// frontier with the start node alone.
    /// </summary>
    void OnGamePlayingState()
    {
        numberOfTries++;
        goalsReached = 0;
        UpdateTriesText();
        PrepareAllComponents();

        activeNodes = new List<EarPuzzleNode>();

        var startNode = nodes.Find(node => node is EarPuzzleStart) as EarPuzzleStart;

        // With no start node, the machine stays in Playing and the solution loop never starts.
        if (startNode == null)
            return;

        startNode.State = EarPuzzleStart.StartState.Pressed;
        activeNodes.Add(startNode);

        solutionLoopFSM.DoTransition(SolutionTransition.TrySolution);
    }

    void OnGameCompleteState()
    {
        var startNode = nodes.OfType<EarPuzzleStart>().FirstOrDefault();
        startNode.State = EarPuzzleStart.StartState.Pressed;

        // Marks the start node Pressed and reports completion to the menu page.
        MenuPage<EarPuzzleMenuPage>.Instance.LevelWasCompleted();
    }
    void OnSolutionIdleState()
    {
        // A solution loop that returns to Idle ends the current attempt.
        GameFSM.DoTransition(GameTransition.SolutionEnded);
    }

    void OnSolutionActivateConnectionsState()
    {
        // An empty frontier ends the attempt; this happens when no condition passed in the
        // previous evaluation.
        if (activeNodes.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionTransition.NoMoreNodesOrConnections);
            return;
        }

        activeConnections = new List<EarPuzzleConnection>();

        // Gathers every non-null outgoing connection of every frontier node and activates it.
        foreach (var node in activeNodes)
        {
            foreach (var connection in node.OutgoingConnections)
            {
                if (connection != null)
                {
                    activeConnections.Add(connection);
                    connection.Activate();
                }
            }
        }

        // The move to ActivateTargets happens inside this coroutine, once the fill animation
        // finishes.
        StartCoroutine(AnimateConnectionsRoutine());
    }

    /// <summary>
    /// Activates each connection's target, skipping null targets, then waits WaitTimeBetweenSteps
    /// (0.1 s) before moving on.
    /// </summary>
    void OnSolutionActivateTargetsState()
    {
        if (activeConnections.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionTransition.NoMoreNodesOrConnections);
            return;
        }

        foreach (var connection in activeConnections)
        {
            if (connection.TargetNode != null)
            {
                connection.TargetNode.Activate();
            }
        }

        StartCoroutine(WaitAndDoTransition(SolutionTransition.AllTargetsActivated));
    }

    void OnSolutionEvaluateConditionsState()
    {
        if (activeConnections.Count == 0)
        {
            solutionLoopFSM.DoTransition(SolutionTransition.NoMoreNodesOrConnections);
            return;
        }

        // The new frontier holds only the targets whose connection condition passed; a target
        // reached by two passing connections appears twice.
        activeNodes = new List<EarPuzzleNode>();

        foreach (var connection in activeConnections)
        {
            if (connection.EvaluateCondition())
            {
                activeNodes.Add(connection.TargetNode);
            }
        }

        solutionLoopFSM.DoTransition(SolutionTransition.ConditionsChecked);
    }

    private FSM<SolutionState, SolutionTransition> solutionLoopFSM;

    /// <summary>
    /// Short pause between solution steps, used after activating targets.
    /// </summary>
    private IEnumerator WaitAndDoTransition(SolutionTransition transition)
    {
        yield return new WaitForSeconds(WaitTimeBetweenSteps);
        solutionLoopFSM.DoTransition(transition);
    }

    /// <summary>
    /// One shared progress value drives every active connection's fill. At about 60 fps each frame
    /// adds roughly 0.033, so about 30 frames pass. The clamp makes the last frame set exactly 1,
    /// which ends the loop.
    /// </summary>
    private IEnumerator AnimateConnectionsRoutine()
    {
        var progress = 0f;

        while (progress < 1f)
        {
            progress += Time.smoothDeltaTime * StepAnimationSpeed;
            progress = Mathf.Clamp(progress, 0f, 1f);

            foreach (var connection in activeConnections)
            {
                connection.ConnectionLineProgress.fillAmount = progress;
            }

            yield return null;
        }

        solutionLoopFSM.DoTransition(SolutionTransition.ConnectionsAnimated);
    }

    /// <summary>
    /// Fades alpha from 0 to 1 at the same rate. The CanvasGroup comes from GetComponent, not from
    /// the CanvasGroup field.
    /// </summary>
    private IEnumerator ShowLevelAnimationRoutine()
    {
        var canvasGroup = GetComponent<CanvasGroup>();
        var progress = 0f;

        while (progress < 1f)
        {
            progress += Time.smoothDeltaTime * StepAnimationSpeed;
            progress = Mathf.Clamp(progress, 0f, 1f);

            canvasGroup.alpha = progress;

            yield return null;
        }
    }

    private IEnumerator HideLevelAnimationRoutine()
    {
        var canvasGroup = GetComponent<CanvasGroup>();
        var progress = 0f;

        while (progress < 1f)
        {
            progress += Time.smoothDeltaTime * StepAnimationSpeed;
            progress = Mathf.Clamp(progress, 0f, 1f);

            canvasGroup.alpha = 1 - progress;

            yield return null;
        }

        // The level is deactivated only after the fade ends, so a Show during the fade stops this
        // and the level stays visible.
        gameObject.SetActive(false);
    }

    public void Hide()
    {
        // Only an active level hides: effects and notes are cleared first, and alpha is forced to
        // 1 so the fade starts fully visible.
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

    private ISynth synth;

    void OnDestroy()
    {
        // Releases the synth when the level object is destroyed.
        Disposable.SafeDispose(ref synth);
    }

    GlowWaveEffect CreateNotePlayEffect()
    {
        var effect = NoteEffectContainer.InstantiateAndPrepare(NoteEffectPrefab);
        return effect;
    }

    public void ClearAllWaveEffects()
    {
        if (playingEffects == null)
        {
            return;
        }

        // Always takes index 0, because ReturnWaveEffect removes the effect from playingEffects
        // and shrinks the list until it is empty.
        while (playingEffects.Count > 0)
        {
            ReturnWaveEffect(playingEffects[0]);
        }
    }

    /// <summary>
    /// Uses the notes list set by SetData; it is empty if SetData has not run.
    /// </summary>
    public void ClearAllNotes()
    {
        foreach (var note in notes)
        {
            note.Clear();
        }
    }

    public GlowWaveEffect GetWaveEffect()
    {
        // Each effect handed out is tracked so ClearAllWaveEffects can return it later.
        var effect = notePlayEffectPool.Get();
        playingEffects.Add(effect);
        return effect;
    }

    public void ReturnWaveEffect(GlowWaveEffect effect)
    {
        // Stops the effect, stops tracking it and puts it back in the pool for GetWaveEffect to
        // reuse.
        effect.Stop();
        playingEffects.Remove(effect);
        notePlayEffectPool.Return(effect);
    }

    public enum SolutionState
    {
        Idle,
        ActivateConnections,
        ActivateTargets,
        EvaluateConditions
    }

    public void OnPlayButtonPressed()
    {
        GameFSM.DoTransition(GameTransition.PlayButtonPressed);
    }

    private void InitializeSynth()
    {
        // Built once per level, choosing a MIDI instrument from the profile's current instrument;
        // any other instrument falls back to steel acoustic guitar. Every case passes the same
        // second argument.
        if (synth == null)
        {
            switch (ProfileManager.CurrentInstrument)
            {
                case Instrument.KEYS:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticGrandPiano, 6);
                    break;
                case Instrument.BRASS:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Brass, 6);
                    break;
                case Instrument.BASS:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticBass, 6);
                    break;
                default:
                    synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.AcousticGuitarSteel, 6);
                    break;
            }
        }
    }

    public void PlayMidiNote(int midiNote, Vector3 position, Color color)
    {
        // The synth is created on the first note played, not at setup.
        if (synth == null)
        {
            InitializeSynth();
        }

        // If no synth could be created, neither the sound nor the glow effect is played.
        if (synth != null)
        {
            synth.PlayMidiNote(midiNote, TimeSpan.Zero, TimeSpan.FromSeconds(PlayDuration));
            // The effect is given ReturnWaveEffect as its callback so it can return itself to the
            // pool.
            GetWaveEffect().Initialize(ReturnWaveEffect, position, color);
        }
    }

    public enum SolutionTransition
    {
        TrySolution,
        ConnectionsAnimated,
        AllTargetsActivated,
        ConditionsChecked,
        NoMoreNodesOrConnections,
        Reset
    }

    /// <summary>
    /// Called at the start of every attempt, before the start node is pressed.
    /// </summary>
    public void PrepareAllComponents()
    {
        foreach (var node in nodes)
        {
            node.Prepare();
        }

        foreach (var connection in connections)
        {
            connection.Prepare();
        }

        foreach (var note in notes)
        {
            note.Prepare();
        }
    }

    /// <summary>
    /// Called on every Show, after initialization or the reset transitions.
    /// </summary>
    public void ResetAllComponents()
    {
        foreach (var node in nodes)
        {
            node.Reset();
        }

        foreach (var connection in connections)
        {
            connection.Reset();
        }

        foreach (var note in notes)
        {
            note.Reset();
        }
    }

    /// <summary>
    /// Suppose goalCount = 2 and both goals are reached in one step. The first call plays the
    /// success sound and sets the flag. The second reaches 2 &gt;= 2, may play the voiceover and
    /// completes the puzzle, while the flag keeps the success sound from playing again. With
    /// goalCount = 0, the first call completes the puzzle.
    /// </summary>
    public void GoalReached(Vector3 position, Color color)
    {
        GetWaveEffect().Initialize(ReturnWaveEffect, position, color);

        goalsReached++;
        if (goalsReached >= goalCount)
        {
            if (UnityEngine.Random.value <= ChanceForGreatVoiceover)
                AudioEngine.Instance.CreateAudio(SoundBank.Sound.VoiceOver_Great).Play();

            GameFSM.DoTransition(GameTransition.PuzzleComplete);
        }

        if (!goalSFXPlayedThisFrame)
        {
            AudioEngine.Instance.CreateAudio(SoundBank.Sound.GenericSuccess).Play();
            goalSFXPlayedThisFrame = true;

            this.DelayedCall(1, () => { goalSFXPlayedThisFrame = false; });
        }
    }

    public void SetNoteAnimationTimes(bool waitForLevelAppearing)
    {
        for (var i = 0; i < notes.Count; i++)
        {
            // With the wait off, the first note moves at once and each later note moves 0.25 s
            // after the one before it.
            var waitTime = waitForLevelAppearing ? TimeBeforeFirstLevelAppearing : 0f;
            waitTime += i * TimeBetweenNoteAnimations;
            notes[i].TimeToWaitBeforeMoving = waitTime;
        }
    }

    /// <summary>
    /// Public, so other code can read ActiveState or fire transitions.
    /// </summary>
    public FSM<GameState, GameTransition> GameFSM;
    public enum GameState
    {
        /// <summary>
        /// Invalid appears in no state or transition added here.
        /// </summary>
        Invalid = -1,
        Initializing = 0,
        Idle,
        Playing,
        Complete
    }

    public enum GameTransition
    {
        Initialized,
        PlayButtonPressed,
        SolutionEnded,
        PuzzleComplete,
        Reset
    }

    public GlossaryKeyword LevelState;
}
