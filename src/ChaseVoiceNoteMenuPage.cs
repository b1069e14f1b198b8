/*
 * Runs a voice-training exercise as a list of steps taken from a TrainingPianoRollRangeComputer. A
 * step can play notes, show messages, or wait for the player to sing given pitches, either a
 * melody or harmony notes over held root notes. ShowInstance sets up the exercise runner, the
 * synths and the indicator pools, then starts step 0. Every step ends by calling NextStep, which
 * moves to the next step or, after the last one, turns the collected stats into a
 * TrainingStepEvaluation. While a step waits, the runner's two callbacks share activityIsAccepted,
 * waitForMidiIndex and the duration counters to fill each chased note until it is accepted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.WelEvaluator;
using Zenject;
using System.Collections;
using System.Collections.Generic;
using MusicRepresentations;
using DG.Tweening;

public class ChaseVoiceNoteMenuPage : VoiceMinigame<ChaseVoiceNoteMenuPage>, VoiceExerciseRunner.IClient
{
    /// <summary>
    /// While the voice does not match, progress shrinks at this fraction of the elapsed time, so 1
    /// s of failure removes 0.2 s of progress.
    /// </summary>
    private const float FailFactor = 0.2f;
    /// <summary>
    /// Tween length for moving the voice indicator's anchors on each voice update.
    /// </summary>
    private const float AnimationTime = 0.1f;
    /// <summary>
    /// Duration and travel passed to AnimateFromRectTransform when a success indicator flies off an
    /// accepted note.
    /// </summary>
    private const float IndicatorAnimationTime = 1.0f;
    private const float IndicatorAnimatedOffset = 100.0f;
    private const float DisplayedMidiMarginOffset = 5.0f;

    [Header("Gameplay elements")]
    public ChaseVoiceNoteLayoutSetup CardLayoutSetup;
    public ChaseVoiceNoteLayoutSetup ChasedNotesLayoutSetup;
    public ChaseVoiceNoteLayoutSetup RootNotesLayoutSetup;
    public ChaseVoiceNoteMessageMenu MessageMenu;
    public RectTransform SuccessIndicatorsParent;
    public RectTransform VoiceIndicatorRectTransform;
    public ParticleSystem PitchParticleSystem;
    public Button ReplayButton;
    public Button SkipButton;

    [Header("Prefabs")]
    public ChaseVoiceNoteIndicator SingleNoteSuccessIndicatorPrefab;
    public ChaseVoiceNoteIndicator MelodySuccessIndicatorPrefab;

    /// <summary>
    /// Step list for the whole run, taken from chaseData or from the task's GameData in
    /// ShowInstance.
    /// </summary>
    private TrainingPianoRollRangeComputer data;
    private int currentStepIndex;

    /// <summary>
    /// Gets one entry per waiting step that was completed or skipped; steps that only play notes or
    /// show messages add nothing.
    /// </summary>
    private readonly List<TrainingNoteEvaluation> stepStatsBuffer = new List<TrainingNoteEvaluation>();
    /// <summary>
    /// Per-note stats for the step in progress; cleared when that step completes or is skipped.
    /// </summary>
    private readonly List<TrainingPhraseStepEvaluation> noteStatsBuffer = new List<TrainingPhraseStepEvaluation>();
    /// <summary>
    /// Index of the note being sung, both in the step's MidiInfo and in the chased layout's
    /// elements.
    /// </summary>
    private int waitForMidiIndex;
    /// <summary>
    /// -1 means the next HandleEventEvaluated counts zero elapsed time instead of measuring from an
    /// old timestamp.
    /// </summary>
    private float lastEvaluationTime = -1f;

    /// <summary>
    /// Computed once per show: x is time and y is the MIDI range shown, and y is used to map sung
    /// pitch to a 0..1 height.
    /// </summary>
    private Rect visibleMidiArea;
    /// <summary>
    /// Seconds of matching voice needed to accept the current note; the next three fields are reset
    /// for each note.
    /// </summary>
    private float eventTotalDuration;
    private float eventProgressDuration;
    private float successRecognitionDuration;
    private float failedRecognitionDuration;
    /// <summary>
    /// Written by HandleVoiceEvaluationUpdate and read by HandleEventEvaluated, which uses the last
    /// value set.
    /// </summary>
    private bool activityIsAccepted;

    private VoiceExerciseRunner exerciseRunner;
    private bool testExercise;

    /// <summary>
    /// Second synth for root notes started with NoteOn and held until AllNotesOff; synth plays the
    /// timed notes.
    /// </summary>
    private ISynth sustainedSynth;

    private Pool<ChaseVoiceNoteIndicator> singleNoteSuccessIndicatorPool;
    private Pool<ChaseVoiceNoteIndicator> melodySuccessIndicatorPool;

    /// <summary>
    /// Alpha 128 of 255 makes root notes half transparent.
    /// </summary>
    private readonly Color rootNoteColor = new Color32(214, 122, 45, 128);

    #region Public API (TaskMenuPage)
    /// <summary>
    /// Binds the evaluator as a single instance in the new page's container, then runs the task,
    /// whose GameData supplies the steps.
    /// </summary>
    public static void Show(
        MinigameTask task,
        WelEvaluator welEvaluator)
    {
        CreateInstance(Container =>
        {
            Container.BindInstance(welEvaluator).AsSingle();
        });
        Instance.ShowInstance(task);
    }

    /// <summary>
    /// A test run of steps made in the editor (ChaseVoiceNoteEditorMenuPage), with no task: a test run closes at the
    /// end without keeping a result.
    /// </summary>
    public static void ShowStandalone(TrainingPianoRollRangeComputer chaseData, bool testExercise = false)
    {
        // A call while the page is visible is ignored, so a running exercise is not restarted.
        if (Visible.Value)
        {
            return;
        }
        CreateInstance();
        // Read only in FinishMinigame, where a test run closes without saving a result.
        Instance.testExercise = testExercise;
        Instance.ShowInstance(null, chaseData);
    }

    /// <summary>
    /// Needs a non-null chaseData or a task; with both null, reading task.GameData throws.
    /// </summary>
    private void ShowInstance(
        MinigameTask task, TrainingPianoRollRangeComputer chaseData = null)
    {
        Initialize(task);
        data = chaseData ?? task.GameData as TrainingPianoRollRangeComputer;

        currentStepIndex = 0;
        // Every layout and the pitch mapping use this one range for the whole run.
        visibleMidiArea = data.RecomputePianoRollRange(0f, 0f);

        Open();

        // Runner and synths must exist before GoToStep(0), because the first step may play notes
        // or resume evaluation at once.
        CreateExerciseRunner();
        InitializeSynth();
        ResetTransposingData();

        // Pools start with 2 single-note indicators and 1 melody indicator, built by the factory
        // methods below.
        singleNoteSuccessIndicatorPool = new Pool<ChaseVoiceNoteIndicator>(GetSingleNoteSuccessIndicator, 2, 0);
        melodySuccessIndicatorPool = new Pool<ChaseVoiceNoteIndicator>(GetMelodySuccessIndicator, 1, 0);

        GoToStep(0);
    }

    /// <summary>
    /// Does nothing when no instance exists.
    /// </summary>
    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }
    #endregion

    #region Miscellaneous
    /// <summary>
    /// Held root notes are silenced before the synths are disposed, and StopAllCoroutines stops
    /// pending playback or success coroutines so they cannot call NextStep after closing.
    /// </summary>
    protected override void Close()
    {
        base.Close();

        Disposable.SafeDispose(ref recordingHandle);
        StopSustainedMidiNotes();
        DisposeExerciseRunner();
        DisposeSynth();

        StopAllCoroutines();
    }
    #endregion

    #region Exercise Runner
    /// <summary>
    /// If the constructor throws ArgumentException, the warning is logged and SafeAssign never
    /// runs, so exerciseRunner keeps its prior value.
    /// </summary>
    private void CreateExerciseRunner()
    {
        try
        {
            Disposable.SafeAssign(ref exerciseRunner, new VoiceExerciseRunner(wel, this));
        }
        catch (ArgumentException e)
        {
            Debug.LogWarning(e);
        }
    }

    private void DisposeExerciseRunner()
    {
        Disposable.SafeDispose(ref exerciseRunner);
    }
    #endregion

    #region Inspector events
    /// <summary>
    /// Runs the current step again through GoToStep, which rebuilds its layouts and restarts
    /// waiting from note 0.
    /// </summary>
    public void ReplayButtonPressed()
    {
        GoToStep(currentStepIndex);
    }

    /// <summary>
    /// Drops the partial per-note stats and records the step as an evaluation with no note data and
    /// false, then advances.
    /// </summary>
    public void SkipButtonPressed()
    {
        noteStatsBuffer.Clear();
        var stepStats = new TrainingNoteEvaluation(null, false);
        stepStatsBuffer.Add(stepStats);
        NextStep();
    }
    #endregion

    #region Synth & Voice evaluation
    /// <summary>
    /// Creates both synths only when neither exists yet; both use the same instrument and
    /// arguments.
    /// </summary>
    private void InitializeSynth()
    {
        if (synth != null || sustainedSynth != null)
        {
            return;
        }
        synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.SynthVoice, 2);
        sustainedSynth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.SynthVoice, 2);
    }

    /// <summary>
    /// Disposes only when both synths exist.
    /// </summary>
    private void DisposeSynth()
    {
        if (synth == null || sustainedSynth == null)
        {
            return;
        }
        Disposable.SafeDispose(ref synth);
        Disposable.SafeDispose(ref sustainedSynth);
    }

    /// <summary>
    /// Both static transposition values are zeroed on each show, so every run starts untransposed
    /// whatever an earlier run set.
    /// </summary>
    private void ResetTransposingData()
    {
        Drasaren.WelEvaluator.VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
        VoiceEvaluator.ExerciseTranspositionSemitones = 0;
    }
    #endregion

    #region UI setters
    /// <summary>
    /// rootNotes defaults to false, so only harmony waiting turns on the root layout.
    /// </summary>
    private void SetUIElementsVisibility(
        bool replayButton,
        bool skipButton,
        bool voiceIndicator,
        bool chasedNotes,
        bool cardNotes,
        bool rootNotes = false)
    {
        ReplayButton.gameObject.SetActive(replayButton);
        SkipButton.gameObject.SetActive(skipButton);
        VoiceIndicatorRectTransform.gameObject.SetActive(voiceIndicator);
        ChasedNotesLayoutSetup.gameObject.SetActive(chasedNotes);
        CardLayoutSetup.gameObject.SetActive(cardNotes);
        RootNotesLayoutSetup.gameObject.SetActive(rootNotes);
    }

    /// <summary>
    /// Play or Stop is called only when the state changes, since this runs on every voice update.
    /// </summary>
    private void SetPitchCurveVisible(bool showPitchCurve)
    {
        if (!PitchParticleSystem.isPlaying && showPitchCurve)
        {
            PitchParticleSystem.Play();
        }
        else if (PitchParticleSystem.isPlaying && !showPitchCurve)
        {
            PitchParticleSystem.Stop();
        }
    }
    #endregion

    #region Minigame flow control
    /// <summary>
    /// HideRequiredNotes must run after SetupLayoutAgents, because it reaches the chased elements
    /// by the same indices.
    /// </summary>
    private void SetupVisibleMidiNotes(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        var nodeRects = CreateVisibleNoteRectList(midiInfoList);

        SetupLayoutAgents(nodeRects);
        HideRequiredNotes(midiInfoList);
    }

    /// <summary>
    /// Colors and labels are applied after the layouts are built, since both address elements by
    /// index.
    /// </summary>
    private void SetupHarmonyMidiNotes(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        var rootRects = new List<Rect>();
        var chasedRects = new List<Rect>();
        CreateHarmonyNoteRectLists(midiInfoList, rootRects, chasedRects);

        SetupLayoutAgents(rootRects, chasedRects);
        ColorizeRootNotes(midiInfoList);
        SetNoteLabels(midiInfoList);
    }

    /// <summary>
    /// Unlike melodies, every pair starts at x 0: durations 1 and 2 give root and chased rects at x
    /// 0 with widths 1 and 2, one semitone high, at the root and harmony pitches.
    /// </summary>
    private void CreateHarmonyNoteRectLists(List<TrainingPianoRollMidiValue> midiInfoList, List<Rect> rootRects, List<Rect> chasedRects)
    {
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            var midiInfo = midiInfoList[i];
            var rootMidi = midiInfo.GetMidiValue();
            var chasedMidi = midiInfo.GetHarmonyMidiValue();

            var rootRect = new Rect(0, rootMidi, midiInfo.Duration, 1);
            var chasedRect = new Rect(0, chasedMidi, midiInfo.Duration, 1);

            rootRects.Add(rootRect);
            chasedRects.Add(chasedRect);
        }
    }

    /// <summary>
    /// Notes are placed end to end in time: durations 0.5, 1 and 0.5 give x offsets 0, 0.5 and 1.5,
    /// each rect at its MIDI value and one semitone high.
    /// </summary>
    private List<Rect> CreateVisibleNoteRectList(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        var nodeRects = new List<Rect>();
        float xOffset = 0.0f;
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            var midiInfo = midiInfoList[i];

            Int32 midiNote = midiInfo.GetMidiValue();
            var nodeRect = new Rect(xOffset, midiNote, midiInfo.Duration, 1);
            nodeRects.Add(nodeRect);

            xOffset += midiInfo.Duration;
        }

        return nodeRects;
    }

    /// <summary>
    /// Fills the chased and root layouts with margins; the card layout is left as it was.
    /// </summary>
    private void SetupLayoutAgents(List<Rect> rootRects, List<Rect> chasedRects)
    {
        DisposeChasedNotes();
        SetupLayoutAgent(ChasedNotesLayoutSetup, chasedRects, true);
        SetupLayoutAgent(RootNotesLayoutSetup, rootRects, true);
    }

    /// <summary>
    /// The chased layout (with margins) and the card layout (without) get the same rects.
    /// </summary>
    private void SetupLayoutAgents(List<Rect> nodeRects)
    {
        DisposeChasedNotes();
        SetupLayoutAgent(ChasedNotesLayoutSetup, nodeRects, true);
        SetupLayoutAgent(CardLayoutSetup, nodeRects, false);
    }

    /// <summary>
    /// Every layout gets the same visibleMidiArea, so all layers share one coordinate range.
    /// </summary>
    private void SetupLayoutAgent(ChaseVoiceNoteLayoutSetup layoutSetup, List<Rect> rectList, bool useMargins)
    {
        layoutSetup.VisibleRect = visibleMidiArea;
        layoutSetup.SetRectData(rectList.AsReadOnly(), useMargins);
    }

    /// <summary>
    /// Each chased element's Progress is set to 0 in the callback as it is disposed.
    /// </summary>
    private void DisposeChasedNotes()
    {
        ChasedNotesLayoutSetup.DisposeAllElements(rtr =>
        {
            var element = rtr.GetComponent<ChaseVoiceNoteChasedElement>();
            element.Progress = 0f;
        });
    }

    /// <summary>
    /// Root elements read "Root"; chased elements show their HarmonyOffset as text.
    /// </summary>
    private void SetNoteLabels(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            RootNotesLayoutSetup.SetLabel(i, "Root");
            ChasedNotesLayoutSetup.SetLabel(i, midiInfoList[i].HarmonyOffset.ToString());
        }
    }

    private void ColorizeRootNotes(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            RootNotesLayoutSetup.SetNoteColor(i, rootNoteColor);
        }
    }

    /// <summary>
    /// Only chased elements are hidden for notes marked IsHidden; the card layout built from the
    /// same rects still shows them.
    /// </summary>
    private void HideRequiredNotes(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        for (var i = 0; i < midiInfoList.Count; i++)
        {
            ChasedNotesLayoutSetup.GetElementAtIndex(i).gameObject.SetActive(!midiInfoList[i].IsHidden);
        }
    }

    /// <summary>
    /// Only synth is null-checked; the call shows only the chased notes and pauses evaluation,
    /// which StartWaitingForMidiNotes resumes later. A sustained note has no end time, while a
    /// timed one starts now and lasts its Duration in seconds.
    /// </summary>
    private void PlayMidiNote(TrainingPianoRollMidiValue midiInfoEntry, bool sustained = false)
    {
        if (synth == null)
        {
            Debug.LogError("Could not play midi note. Synthethizer is not initialized.");
            return;
        }

        SetUIElementsVisibility(false, false, false, true, false);
        exerciseRunner.PauseEvaluating();

        Int32 midi = midiInfoEntry.GetMidiValue();
        if (sustained)
        {
            sustainedSynth.NoteOn(midi, 1f);
        }
        else
        {
            synth.PlayMidiNote(midi, TimeSpan.Zero, TimeSpan.FromSeconds(midiInfoEntry.Duration), 1f);
        }
    }

    /// <summary>
    /// All roots start in the same frame, so they sound together as a chord.
    /// </summary>
    private void PlaySustainedMidiNote(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            var midiInfo = midiInfoList[i];
            PlayMidiNote(midiInfo, true);
        }
    }
    
    /// <summary>
    /// Returns when sustainedSynth is null, so NextStep and Close can call it either way.
    /// </summary>
    private void StopSustainedMidiNotes()
    {
        if (sustainedSynth == null)
        {
            return;
        }
        sustainedSynth.AllNotesOff();
    }

    /// <summary>
    /// Plays notes one after another, each waiting its own Duration; 0.5 and 1 s notes call
    /// NextStep after about 1.5 s, and an empty list calls it at once.
    /// </summary>
    private IEnumerator PlayMidiNoteAction(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            var midiInfo = midiInfoList[i];
            PlayMidiNote(midiInfo);
            yield return new WaitForSeconds(midiInfo.Duration);
        }
        NextStep();
    }

    /// <summary>
    /// Each note is played while its chased element is highlighted for the same time; singing
    /// starts only after the whole phrase.
    /// </summary>
    private IEnumerator PlayAndWaitForMidiNoteAction(List<TrainingPianoRollMidiValue> midiInfoList)
    {
        if (midiInfoList.Count <= 0)
        {
            yield break;
        }
        for (int i = 0; i < midiInfoList.Count; i++)
        {
            var midiInfo = midiInfoList[i];
            PlayMidiNote(midiInfo);
            ChasedNotesLayoutSetup.GetElementAtIndex(i).GetComponent<ChaseVoiceNoteChasedElement>().Highlight(midiInfo.Duration);
            yield return new WaitForSeconds(midiInfo.Duration);
        }
        StartWaitingForMidiNotes(midiInfoList);
    }

    /// <summary>
    /// An empty list skips straight to the next step. The card layout shows for melodies and the
    /// root layout for harmony, and waiting always starts at note 0.
    /// </summary>
    private void StartWaitingForMidiNotes(List<TrainingPianoRollMidiValue> midiInfoList, bool waitForHarmonyNotes = false)
    {
        if (midiInfoList.Count <= 0)
        {
            NextStep();
            return;
        }

        SetUIElementsVisibility(true, true, true, true, !waitForHarmonyNotes, waitForHarmonyNotes);

        lastEvaluationTime = -1f;

        exerciseRunner.ResumeEvaluating();
        
        waitForMidiIndex = 0;
        
        StartWaitingForMidiNote(midiInfoList[waitForMidiIndex], waitForHarmonyNotes);
    }
    
    /// <summary>
    /// Resets the per-note counters and tells the runner which pitch to detect and for how long.
    /// </summary>
    private void StartWaitingForMidiNote(Int32 midi, float eventDuration)
    {
        eventTotalDuration = eventDuration;
        eventProgressDuration = 0f;
        successRecognitionDuration = 0f;
        failedRecognitionDuration = 0f;
        
        exerciseRunner.SetupMidiNodeToDetect(midi, eventDuration);
    }

    /// <summary>
    /// Harmony waiting targets GetHarmonyMidiValue instead of the root pitch.
    /// </summary>
    private void StartWaitingForMidiNote(TrainingPianoRollMidiValue midiInfo, bool waitForHarmonyNote = false)
    {
        var midi = waitForHarmonyNote ? midiInfo.GetHarmonyMidiValue() : midiInfo.GetMidiValue();
        var eventDuration = midiInfo.Duration;

        StartWaitingForMidiNote(midi, eventDuration);
    }

    /// <summary>
    /// The accepted element is fetched before waitForMidiIndex moves, so the indicator flies from
    /// the note just finished. Another note waits under the step's harmony flag; after the last
    /// note, the step's stats are stored, evaluation pauses and a success sound leads to the next
    /// step.
    /// </summary>
    private void MidiNoteWasAccepted()
    {
        var chasedElement = ChasedNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
        var noteStats = new TrainingPhraseStepEvaluation(successRecognitionDuration, failedRecognitionDuration);
        noteStatsBuffer.Add(noteStats);

        var nextIndex = waitForMidiIndex + 1;
        var currentStep = data.Steps[currentStepIndex];
        Pool<ChaseVoiceNoteIndicator> indicatorPool;
        if (nextIndex < currentStep.MidiInfo.Count)
        {
            indicatorPool = singleNoteSuccessIndicatorPool;
            waitForMidiIndex = nextIndex;
            StartWaitingForMidiNote(currentStep.MidiInfo[nextIndex], currentStep.Type == WorkoutStepType.PlayRootAndWaitHarmony);
        }
        else
        {
            indicatorPool = melodySuccessIndicatorPool;
            var stepStats = new TrainingNoteEvaluation(noteStatsBuffer.ToArray(), true);
            stepStatsBuffer.Add(stepStats);
            noteStatsBuffer.Clear();
            
            waitForMidiIndex = 0;
            lastEvaluationTime = -1f;
            exerciseRunner.PauseEvaluating();
            
            
            StartCoroutine(PlayOKAndGoToNextStep());
        }

        var indicator = SpawnFromPool(indicatorPool);
        // The indicator goes back to the pool it came from once its animation ends.
        indicator.AnimateFromRectTransform(chasedElement, IndicatorAnimatedOffset, IndicatorAnimationTime, () =>
        {
            ReturnIndicatorToPool(indicator, indicatorPool);
        });
    }

    /// <summary>
    /// An empty list advances at once; otherwise all gameplay UI is hidden and evaluation paused
    /// while messages show.
    /// </summary>
    private void DisplayMessages(List<TrainingPianoRollMessage> messageInformationList)
    {
        if (messageInformationList.Count <= 0)
        {
            NextStep();
            return;
        }
        SetUIElementsVisibility(false, false, false, false, false);

        exerciseRunner.PauseEvaluating();
        DisplayMessageAtIndex(messageInformationList, 0);
    }

    /// <summary>
    /// Each message's close callback shows the next one, and NextStep runs after the last.
    /// </summary>
    private void DisplayMessageAtIndex(List<TrainingPianoRollMessage> messageInformationList, int index)
    {
        if (index < messageInformationList.Count)
        {
            MessageMenu.DisplayMessage(
                messageInformationList[index].Text, 
                () => DisplayMessageAtIndex(messageInformationList, index + 1));
        }
        else
        {
            NextStep();
        }
    }

    /// <summary>
    /// A test run only closes. Otherwise the result is written to the task, and the end page gets
    /// the full evaluation when it has a ChaseVoiceNoteEndContent.
    /// </summary>
    private void FinishMinigame(TrainingStepEvaluation exerciseCompletion)
    {
        if (testExercise)
        {
            Hide();
            return;
        }
        task.SetTaskStatus(exerciseCompletion.Completion, exerciseCompletion.Stars, true, true, false);
        MinigameEndMenuPage.Show(task);
        var content = MinigameEndMenuPage.Instance.GetComponentInChildren<ChaseVoiceNoteEndContent>();
        if (content != null)
        {
            content.Initialize(task, exerciseCompletion);
        }
        Hide();
    }
    #endregion

    #region Indicator spawning
    private ChaseVoiceNoteIndicator GetSingleNoteSuccessIndicator()
    {
        return GetIndicatorFromPrefab(SingleNoteSuccessIndicatorPrefab);
    }

    private ChaseVoiceNoteIndicator GetMelodySuccessIndicator()
    {
        return GetIndicatorFromPrefab(MelodySuccessIndicatorPrefab);
    }

    /// <summary>
    /// Each new indicator is a child of SuccessIndicatorsParent.
    /// </summary>
    private ChaseVoiceNoteIndicator GetIndicatorFromPrefab(ChaseVoiceNoteIndicator prefab)
    {
        var instance = SuccessIndicatorsParent.InstantiateUGUI<ChaseVoiceNoteIndicator>(prefab);
        instance.gameObject.SetActive(false); // Should be deactivated for correct opening animation
        return instance;
    }
    
    private ChaseVoiceNoteIndicator SpawnFromPool(Pool<ChaseVoiceNoteIndicator> pool)
    {
        var indicator = pool.Get();
        indicator.gameObject.SetActive(true);
        return indicator;
    }

    /// <summary>
    /// Deactivated before going back, so the next SpawnFromPool activates it from inactive, like a
    /// fresh one.
    /// </summary>
    private void ReturnIndicatorToPool(ChaseVoiceNoteIndicator indicator, Pool<ChaseVoiceNoteIndicator> pool)
    {
        indicator.gameObject.SetActive(false);
        pool.Return(indicator);
    }
    #endregion

    #region Stepping
    /// <summary>
    /// Held root notes end with their step. With 3 steps, leaving index 2 gives 3, equal to Count,
    /// so the exercise is evaluated and the stats buffer cleared.
    /// </summary>
    private void NextStep()
    {
        StopSustainedMidiNotes();
        var nextStep = currentStepIndex + 1;
        if (nextStep < data.Steps.Count)
        {
            GoToStep(nextStep);
        }
        else
        {
            // Exercise is finished
            var exerciseCompletion = new TrainingStepEvaluation(stepStatsBuffer.ToArray());
            stepStatsBuffer.Clear();
            FinishMinigame(exerciseCompletion);
        }
    }

    private void GoToStep(int index)
    {
        // Out-of-range indices are ignored.
        if (index < 0 || index >= data.Steps.Count)
        {
            return;
        }
        currentStepIndex = index;
        var step = data.Steps[currentStepIndex];

        switch (step.Type)
        {
            case WorkoutStepType.PlayMidi:
                StartCoroutine(PlayMidiNoteAction(step.MidiInfo));
                break;
            case WorkoutStepType.WaitForMidi:
                SetupVisibleMidiNotes(step.MidiInfo);
                StartWaitingForMidiNotes(step.MidiInfo);
                break;
            case WorkoutStepType.PlayAndWaitForMidi:
                SetupVisibleMidiNotes(step.MidiInfo);
                StartCoroutine(PlayAndWaitForMidiNoteAction(step.MidiInfo));
                break;
            case WorkoutStepType.InfoMessage:
                DisplayMessages(step.MessageInfo);
                break;
            // Playing the roots hides UI and pauses evaluation, so StartWaitingForMidiNotes must
            // come last to show the UI and resume evaluation.
            case WorkoutStepType.PlayRootAndWaitHarmony:
                PlaySustainedMidiNote(step.MidiInfo);
                SetupHarmonyMidiNotes(step.MidiInfo);
                StartWaitingForMidiNotes(step.MidiInfo, true);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Plays the success clip at the effect volume, then waits half a second before NextStep.
    /// </summary>
    private IEnumerator PlayOKAndGoToNextStep()
    {
        SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.GenericSuccess).Play(PrivarenSettings.SoundEffectVolume, false, false);
        yield return new WaitForSeconds(0.5f);
        NextStep();
    }
    #region VoiceExerciseRunner.IClient implementation
    /// <summary>
    /// Ignores updates with empty arrays and uses only the first point of each. The indicator's x
    /// follows the current chased element's fill (anchors 0.2 to 0.6 at Progress 0.5 give 0.4; no
    /// element gives 0.5). The y changes only when activity exceeds 0.7: with yMin 60 and height
    /// 12, pitch 66 gives 6/12 = 0.5, and pitch 80 clamps to 1.
    /// </summary>
    public void HandleVoiceEvaluationUpdate(VoiceEvaluationState voiceEvaluationState)
    {
        if (voiceEvaluationState.latestPitchCurvePointsMidi.Length <= 0)
        {
            return;
        }
        if (voiceEvaluationState.latestPitchCurvePointsActivity.Length <= 0)
        {
            return;
        }

        Vector2 rectMinOffset = VoiceIndicatorRectTransform.anchorMin;
        Vector2 rectMaxOffset = VoiceIndicatorRectTransform.anchorMax;

        float defaultXOffset = 0.5f;

        var chasedElement = ChasedNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
        if (chasedElement != null)
        {
            var chasedElementComponent = chasedElement.GetComponent<ChaseVoiceNoteChasedElement>();
            var chasedWidth = chasedElement.anchorMax.x - chasedElement.anchorMin.x;
            defaultXOffset = chasedElement.anchorMin.x + chasedWidth * chasedElementComponent.Progress;
        }
        rectMinOffset.x = defaultXOffset;
        rectMaxOffset.x = defaultXOffset;

        activityIsAccepted = voiceEvaluationState.latestPitchCurvePointsActivity[0] > 0.7f;
        if (activityIsAccepted)
        {
            var pitchCurvePointMidi = voiceEvaluationState.latestPitchCurvePointsMidi[0];
            var normalizedYMin = Mathf.Clamp(pitchCurvePointMidi - visibleMidiArea.yMin, 0, visibleMidiArea.height);
            var normalizedY = normalizedYMin / visibleMidiArea.height;
            rectMinOffset.y = normalizedY;
            rectMaxOffset.y = normalizedY;
        }

        VoiceIndicatorRectTransform.DOAnchorMin(rectMinOffset, AnimationTime);
        VoiceIndicatorRectTransform.DOAnchorMax(rectMaxOffset, AnimationTime);
        SetPitchCurveVisible(activityIsAccepted);
    }

    /// <summary>
    /// Time counts as progress only when the last voice update was active and the event succeeded.
    /// Otherwise, once progress exists, the full time adds to failed time and progress drops by 0.2
    /// of it: 1.5 s with 0.5 s failed becomes 1.4 s. A zero total accepts on the first call.
    /// </summary>
    public void HandleEventEvaluated(EventSuccessAndTiming e)
    {
        // Fetched before MidiNoteWasAccepted moves the index, so the full fill is set on the note
        // just accepted.
        var chasedElement = ChasedNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
        var chasedElementComponent = chasedElement.GetComponent<ChaseVoiceNoteChasedElement>();

        float deltaTime = lastEvaluationTime < 0f ? 0f : Time.time - lastEvaluationTime;
        lastEvaluationTime = Time.time;

        var progress = 0.0f;

        if (activityIsAccepted && e.Success)
        {
            successRecognitionDuration += deltaTime;
            eventProgressDuration += deltaTime;
        }
        else if (eventProgressDuration > 0f)
        {
            failedRecognitionDuration += deltaTime;
            deltaTime *= FailFactor;
            eventProgressDuration = Mathf.Max(eventProgressDuration - deltaTime, 0f);
        }

        if (eventProgressDuration >= eventTotalDuration)
        {
            MidiNoteWasAccepted();
            progress = 1f;
        }
        else
        {
            progress = Mathf.Clamp01(eventProgressDuration/eventTotalDuration);
        }

        chasedElementComponent.Progress = progress;
    }
    #endregion
}
