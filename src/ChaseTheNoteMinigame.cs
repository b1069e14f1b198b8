/*
 * Runs a sing-along exercise over the steps of a TrainingPianoRollRangeComputer. Initialize builds
 * the voice evaluation runner, two bass synths and the indicator pools, then GoToStep starts step
 * 0. Each step either plays its notes on a coroutine and moves on, or lays out note rectangles and
 * waits for the singer, sometimes after playing the notes or while holding root notes for harmony.
 * While it waits, the runner calls HandleVoiceEvaluationUpdate to move the voice cursor and
 * HandleEventEvaluated to fill the current note; a filled note advances waitForMidiIndex, and the
 * last one stores the step's stats and cancels the page event. Evaluation is paused whenever a
 * note is played and resumes only when waiting starts.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Evaluation;
using static MidiUtilities;
using Drasaren.WelEvaluator;
using UnityEngine;

public class ChaseTheNoteMinigame : MonoBehaviour, VoiceExerciseRunner.IClient {

    /// <summary>
    /// Rate at which held progress drains while the voice misses: 1 s of wrong singing removes 0.2
    /// s of progress.
    /// </summary>
    private const float FailFactor = .2f;
    /// <summary>
    /// Seconds for the voice cursor tween in HandleVoiceEvaluationUpdate.
    /// </summary>
    private const float AnimationTime = 0.1f;

    /// <summary>
    /// Duration and offset passed to each success indicator's AnimateFromRectTransform.
    /// </summary>
    private const float IndicatorAnimationTime = 1f;
    private const float IndicatorAnimatedOffset = 100f;

    [Header("Gameplay elements")]
    public ChaseVoiceNoteLayoutSetup ChasedNotesLayoutSetup;
    public ChaseVoiceNoteLayoutSetup RootNotesLayoutSetup;
    public RectTransform SuccessIndicatorsParent;
    public RectTransform VoiceIndicatorRectTransform;

    [Header("Prefabs")]
    public ChaseVoiceNoteIndicator SingleNoteSuccessIndicatorPrefab;
    public ChaseVoiceNoteIndicator MelodySuccessIndicatorPrefab;

    /// <summary>
    /// Stats of completed steps; MidiNoteWasAccepted adds to it, and NextStep clears it only after
    /// the last step.
    /// </summary>
    private readonly List<ExerciseStepStats> stepStatsBuffer = new List<ExerciseStepStats> ();
    /// <summary>
    /// Per-note stats of the step in progress, moved into one ExerciseStepStats when the step's
    /// last note is accepted.
    /// </summary>
    private readonly List<MidiNoteStats> noteStatsBuffer = new List<MidiNoteStats> ();

    private TrainingPianoRollRangeComputer data;
    private int currentStepIndex;
    /// <summary>
    /// Index of the note being sung within the current step's MidiInfo; it also picks the layout
    /// element that the cursor and the progress fill use.
    /// </summary>
    private int waitForMidiIndex;

    /// <summary>
    /// Piano-roll area with time on x and MIDI pitch on y; its yMin and height map the sung pitch
    /// to the cursor's vertical anchor.
    /// </summary>
    private Rect visibleMidiArea;
    /// <summary>
    /// Seconds of accepted singing the current note needs, the progress so far, and the matched and
    /// missed totals recorded into MidiNoteStats.
    /// </summary>
    private float eventTotalDuration;
    private float eventProgressDuration;
    private float successRecognitionDuration;
    private float failedRecognitionDuration;

    private VoiceExerciseRunner exerciseRunner;

    private ISynth synth;
    private ISynth sustainedSynth;

    private Pool<ChaseVoiceNoteIndicator> singleNoteSuccessIndicatorPool;
    private Pool<ChaseVoiceNoteIndicator> melodySuccessIndicatorPool;

    /// <summary>
    /// Written by HandleVoiceEvaluationUpdate and read by HandleEventEvaluated, so a note fills
    /// only if the latest voice update showed activity above 0.7.
    /// </summary>
    private bool activityIsAccepted;
    /// <summary>
    /// A negative value marks that no event has been evaluated since waiting started, so the first
    /// delta counts as zero.
    /// </summary>
    private float lastEvaluationTime = -1f;
    /// <summary>
    /// Alpha 128 of 255 makes root notes half transparent.
    /// </summary>
    private Color rootNoteColor = new Color32 (214, 122, 45, 128);

    /// <summary>
    /// The runner is disposed first, and sustained notes are stopped while sustainedSynth still
    /// exists.
    /// </summary>
    protected virtual void OnDestroy () {
        Disposable.SafeDispose (ref exerciseRunner);
        StopSustainedMidiNotes ();
        DisposeSynth ();
        StopAllCoroutines ();
    }

    /// <summary>
    /// An ArgumentException from the runner constructor is only logged and leaves exerciseRunner
    /// unchanged.
    /// </summary>
    private void CreateExerciseRunner (WelEvaluator welEvaluator) {
        try {
            Disposable.SafeAssign (ref exerciseRunner, new VoiceExerciseRunner (welEvaluator, this));
        } catch (System.ArgumentException ex) {
            Debug.LogWarning (ex.ToString ());
        }
    }

    private ChaseVoiceNoteIndicator GetSingleNoteSuccessIndicator () {
        return GetIndicatorFromPrefab (SingleNoteSuccessIndicatorPrefab);
    }

    private ChaseVoiceNoteIndicator GetMelodySuccessIndicator () {
        return GetIndicatorFromPrefab (MelodySuccessIndicatorPrefab);
    }

    /// <summary>
    /// Factory for the pools: each indicator is created under SuccessIndicatorsParent and starts
    /// inactive, so SpawnFromPool has to activate it.
    /// </summary>
    private ChaseVoiceNoteIndicator GetIndicatorFromPrefab (ChaseVoiceNoteIndicator indicatorPrefab) {
        var indicator = SuccessIndicatorsParent.InstantiateUGUI (indicatorPrefab, false);
        indicator.gameObject.SetActive (false);
        return indicator;
    }

    private ChaseVoiceNoteIndicator SpawnFromPool (Pool<ChaseVoiceNoteIndicator> pool) {
        var indicator = pool.Get ();
        indicator.gameObject.SetActive (true);
        return indicator;
    }

    private void ReturnIndicatorToPool (ChaseVoiceNoteIndicator indicator, Pool<ChaseVoiceNoteIndicator> pool) {
        indicator.gameObject.SetActive (false);
        pool.Return (indicator);
    }

    /// <summary>
    /// Must run before any evaluation callback, since those read the data, layouts and pools set
    /// here; repeat calls keep the existing synths because InitializeSynth returns early.
    /// </summary>
    public void Initialize (TrainingPianoRollRangeComputer data, WelEvaluator welEvaluator) {
        this.data = data;
        this.currentStepIndex = 0;
        visibleMidiArea = data.RecomputePianoRollRange(0f, 0f);
        CreateExerciseRunner (welEvaluator);
        InitializeSynth ();

        // These counts go straight to Pool; the melody pool starts with one instance instead.
        const int initialPoolCapacity = 2;

        const int newInstancesOnExhaust = 0;

        singleNoteSuccessIndicatorPool = new Pool<ChaseVoiceNoteIndicator> (GetSingleNoteSuccessIndicator, initialPoolCapacity, newInstancesOnExhaust);
        melodySuccessIndicatorPool = new Pool<ChaseVoiceNoteIndicator> (GetMelodySuccessIndicator, 1, newInstancesOnExhaust);

        GoToStep (0);
    }

    /// <summary>
    /// Both synths use the same bass instrument: sustainedSynth holds notes through NoteOn until
    /// AllNotesOff, and synth plays timed notes.
    /// </summary>
    private void InitializeSynth () {
        if (synth != null || sustainedSynth != null)
            return;

        const MidiInstrument bassInstrument = MidiInstrument.Bass;
        synth = SynthFactory.SynthForInstrument (bassInstrument, 2);
        sustainedSynth = SynthFactory.SynthForInstrument (bassInstrument, 2);
    }

    private void DisposeSynth () {
        if (synth == null || sustainedSynth == null)
            return;

        Disposable.SafeDispose (ref synth);
        Disposable.SafeDispose (ref sustainedSynth);
    }

    /// <summary>
    /// Each call hides the voice cursor and pauses evaluation, which stays paused until
    /// StartWaitingForMidiNotes resumes it.
    /// </summary>
    private void PlayMidiNote (TrainingPianoRollMidiValue midiData, bool doSustain = false) {
        if (synth == null) {
            Debug.LogError ("Could not play midi note. Synthethizer is not initialized.");
            return;
        }

        SetUIElementsVisibility (false, true, false);

        exerciseRunner.PauseEvaluating ();

        int midiVal = midiData.GetMidiValue();

        // A sustained note has no duration and rings until StopSustainedMidiNotes, which NextStep
        // and OnDestroy call.
        if (doSustain) {
            sustainedSynth.NoteOn (midiVal, 1f);
        } else {
            synth.PlayMidiNote (midiVal, System.TimeSpan.Zero, System.TimeSpan.FromSeconds (midiData.Duration), 1f);
        }

    }

    private void PlaySustainedMidiNote (List<TrainingPianoRollMidiValue> midiDataList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            var midiData = midiDataList[i];
            PlayMidiNote (midiData, doSustain : true);
        }
    }

    private void StopSustainedMidiNotes () {
        if (sustainedSynth == null)
            return;

        sustainedSynth.AllNotesOff ();
    }

    /// <summary>
    /// Plays the notes one after another, waiting each note's Duration, then advances; an empty
    /// list advances at once.
    /// </summary>
    private IEnumerator PlayMidiNoteAction (List<TrainingPianoRollMidiValue> midiDataList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            var midiData = midiDataList[i];
            PlayMidiNote (midiData);
            yield return new WaitForSeconds (midiData.Duration);
        }
        NextStep ();
    }

    /// <summary>
    /// Element i is highlighted while note i plays, so SetupVisibleMidiNotes must already have
    /// built one chased element per note.
    /// </summary>
    private IEnumerator PlayAndWaitForMidiNoteAction (List<TrainingPianoRollMidiValue> midiDataList) {
        if (midiDataList.Count > 0) {
            for (int i = 0; i < midiDataList.Count; i++) {
                var midiData = midiDataList[i];

                PlayMidiNote (midiData);
                var element = ChasedNotesLayoutSetup.GetElementAtIndex (i).GetComponent<ChaseVoiceNoteChasedElement> ();
                element.Highlight (midiData.Duration);
                yield return new WaitForSeconds (midiData.Duration);
            }
            // Waiting starts only after the last note has finished playing.
            StartWaitingForMidiNotes (midiDataList);
        }
    }

    /// <summary>
    /// With useHarmony the first target is the harmony value of note 0 and the root layout is
    /// shown; an empty list goes straight to NextStep.
    /// </summary>
    private void StartWaitingForMidiNotes (List<TrainingPianoRollMidiValue> midiDataList, bool useHarmony = false) {
        if (midiDataList.Count <= 0) {
            NextStep ();
            return;
        }

        SetUIElementsVisibility (true, true, !useHarmony, useHarmony);

        // Reset so the first evaluated event adds no time from before waiting began.
        lastEvaluationTime = -1f;
        exerciseRunner.ResumeEvaluating ();
        waitForMidiIndex = 0;

        var firstMidiNote = midiDataList[waitForMidiIndex];

        int midiVal = useHarmony ? firstMidiNote.GetHarmonyMidiValue() : firstMidiNote.GetMidiValue();

        float duration = firstMidiNote.Duration;
        StartWaitingForMidiNote (midiVal, duration);
    }

    /// <summary>
    /// Clears every timer for a fresh note and tells the runner which pitch and length to detect.
    /// </summary>
    private void StartWaitingForMidiNote (int midiValue, float duration) {
        eventTotalDuration = duration;
        eventProgressDuration = 0f;
        successRecognitionDuration = 0f;
        failedRecognitionDuration = 0f;
        exerciseRunner.SetupMidiNodeToDetect (midiValue, duration);
    }

    private void StartWaitingForMidiNote (TrainingPianoRollMidiValue midiData) {
        int midiValue = midiData.GetMidiValue();
        float duration = midiData.Duration;
        StartWaitingForMidiNote (midiValue, duration);
    }

    /// <summary>
    /// Called from HandleEventEvaluated once the current note fills. It records the note's timing,
    /// then either moves to the next note in the step or, after the last note, packs the buffered
    /// notes into a successful ExerciseStepStats, pauses evaluation and cancels the page event. For
    /// a three-note step, notes 0 and 1 spawn single-note indicators and note 2 spawns the melody
    /// indicator.
    /// </summary>
    private void MidiNoteWasAccepted () {
        // Read before waitForMidiIndex changes, so the indicator starts at the note just accepted.
        var indicatorPoint = ChasedNotesLayoutSetup.GetElementAtIndex (waitForMidiIndex);

        var noteStats = new MidiNoteStats (successRecognitionDuration, failedRecognitionDuration);
        noteStatsBuffer.Add (noteStats);

        int nextIndex = waitForMidiIndex + 1;
        var currentStep = data.Steps[currentStepIndex];
        Pool<ChaseVoiceNoteIndicator> pool;

        // We need to hold the indicator in closure, because the variable changes
        // before we need the element when the indicator animation ends.
        ChaseVoiceNoteIndicator activeIndicator;

        if (nextIndex < currentStep.MidiInfo.Count) {
            pool = singleNoteSuccessIndicatorPool;
            waitForMidiIndex = nextIndex;
            StartWaitingForMidiNote (currentStep.MidiInfo[nextIndex]);
        } else {
            pool = melodySuccessIndicatorPool;

            var stepStats = new ExerciseStepStats (noteStatsBuffer.ToArray (), true);
            stepStatsBuffer.Add (stepStats);
            noteStatsBuffer.Clear ();

            waitForMidiIndex = 0;

            lastEvaluationTime = -1f;
            exerciseRunner.PauseEvaluating ();

            MenuPage<InteractiveVideoMenuPage>.Instance.CancelEvent ();
        }

        activeIndicator = SpawnFromPool (pool);
        activeIndicator.AnimateFromRectTransform (indicatorPoint, IndicatorAnimatedOffset, IndicatorAnimationTime, () => ReturnIndicatorToPool (activeIndicator, pool));
    }

    /// <summary>
    /// Held root notes are stopped first so they don't sound into the next step; after the last
    /// step, all step stats are cleared and the page event is cancelled.
    /// </summary>
    private void NextStep () {
        StopSustainedMidiNotes ();

        int nextStepIndex = currentStepIndex + 1;

        if (nextStepIndex < data.Steps.Count) {
            GoToStep (nextStepIndex);
        } else {
            stepStatsBuffer.Clear ();
            MenuPage<InteractiveVideoMenuPage>.Instance.CancelEvent ();
        }
    }

    /// <summary>
    /// Indexes out of range are ignored. Steps that wait lay out their notes before waiting starts,
    /// because the waiting code and the highlight coroutine look up elements by index.
    /// </summary>
    private void GoToStep (int stepIndex) {
        if (stepIndex < 0 || stepIndex >= data.Steps.Count)
            return;

        currentStepIndex = stepIndex;
        var currentStep = data.Steps[currentStepIndex];

        switch (currentStep.Type) {
            case WorkoutStepType.PlayMidi:
                StartCoroutine (PlayMidiNoteAction (currentStep.MidiInfo));
                break;
            case WorkoutStepType.WaitForMidi:
                SetupVisibleMidiNotes (currentStep.MidiInfo);
                StartWaitingForMidiNotes (currentStep.MidiInfo, false);
                break;
            case WorkoutStepType.PlayAndWaitForMidi:
                SetupVisibleMidiNotes (currentStep.MidiInfo);
                StartCoroutine (PlayAndWaitForMidiNoteAction (currentStep.MidiInfo));
                break;
            // Root notes sound sustained while the singer is scored against the harmony values.
            case WorkoutStepType.PlayRootAndWaitHarmony:
                PlaySustainedMidiNote (currentStep.MidiInfo);
                SetupHarmonyMidiNotes (currentStep.MidiInfo);
                StartWaitingForMidiNotes (currentStep.MidiInfo, useHarmony : true);
                break;
        }
    }

    /// <summary>
    /// Sets both static transposition offsets on VoiceEvaluator back to zero.
    /// </summary>
    private void ResetTransposingData () {
        VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
        VoiceEvaluator.ExerciseTranspositionSemitones = 0;
    }

    /// <summary>
    /// The root layout's visibility follows showHarmony.
    /// </summary>
    private void SetUIElementsVisibility (bool cursorVisible, bool chasedNotesVisible, bool rootNotesVisible, bool showHarmony = false) {
        VoiceIndicatorRectTransform.gameObject.SetActive (cursorVisible);
        ChasedNotesLayoutSetup.gameObject.SetActive (chasedNotesVisible);
        RootNotesLayoutSetup.gameObject.SetActive (showHarmony);
    }

    /// <summary>
    /// Rebuilds the chased layout from the notes in time order, then deactivates the elements whose
    /// note is flagged IsHidden.
    /// </summary>
    private void SetupVisibleMidiNotes (List<TrainingPianoRollMidiValue> midiPitchDataList) {
        var visibleNoteRectList = CreateVisibleNoteRectList (midiPitchDataList);
        SetupLayoutAgents (visibleNoteRectList);
        HideRequiredNotes (midiPitchDataList);
    }

    private void SetupHarmonyMidiNotes (List<TrainingPianoRollMidiValue> midiPitchDataList) {
        var rootNoteRectList = new List<Rect> ();
        var harmonyNoteRectList = new List<Rect> ();

        CreateHarmonyNoteRectLists (midiPitchDataList, rootNoteRectList, harmonyNoteRectList);
        SetupLayoutAgents (rootNoteRectList, harmonyNoteRectList);
        ColorizeRootNotes (midiPitchDataList);
        SetNoteLabels (midiPitchDataList);
    }

    /// <summary>
    /// Every rect starts at x 0, so each root and harmony pair shares one time position; y is the
    /// pitch and the height is one MIDI step.
    /// </summary>
    private void CreateHarmonyNoteRectLists (List<TrainingPianoRollMidiValue> midiDataList, List<Rect> rootNoteRectList, List<Rect> harmonyNoteRectList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            var midiData = midiDataList[i];
            int midiVal = midiData.GetMidiValue();
            int harmonyMidiVal = midiData.GetHarmonyMidiValue();

            var rootRect = new Rect (0, midiVal, midiData.Duration, 1f);
            var harmonyRect = new Rect (0, harmonyMidiVal, midiData.Duration, 1f);
            rootNoteRectList.Add (rootRect);
            harmonyNoteRectList.Add (harmonyRect);
        }
    }

    /// <summary>
    /// Places notes end to end: durations 0.5 and 1 give rects at x 0 and x 0.5, each with y at the
    /// note's MIDI value and a height of 1.
    /// </summary>
    private List<Rect> CreateVisibleNoteRectList (List<TrainingPianoRollMidiValue> midiDataList) {
        var rectList = new List<Rect> ();
        float pos = 0f;
        for (int i = 0; i < midiDataList.Count; i++) {
            var midiData = midiDataList[i];
            int midiVal = midiData.GetMidiValue();
            var rect = new Rect (pos, midiVal, midiData.Duration, 1f);
            rectList.Add (rect);

            pos += midiData.Duration;
        }

        return rectList;
    }

    /// <summary>
    /// In harmony mode the chased layout holds the harmony notes to sing and the root layout holds
    /// the played roots; only the chased layout is cleared first.
    /// </summary>
    private void SetupLayoutAgents (List<Rect> rootNoteRectList, List<Rect> harmonyNoteRectList) {
        DisposeChasedNotes ();
        SetupLayoutAgent (ChasedNotesLayoutSetup, harmonyNoteRectList);
        SetupLayoutAgent (RootNotesLayoutSetup, rootNoteRectList);
    }

    private void SetupLayoutAgents (List<Rect> visibleNoteRectList) {
        DisposeChasedNotes ();
        SetupLayoutAgent (ChasedNotesLayoutSetup, visibleNoteRectList);
    }

    /// <summary>
    /// Both layouts get the same visibleMidiArea, so they share one pitch scale.
    /// </summary>
    private void SetupLayoutAgent (ChaseVoiceNoteLayoutSetup layoutSetup, List<Rect> elementDataList, bool showOnlyOutlineForBackgroundItems = true) {
        layoutSetup.VisibleRect = visibleMidiArea;
        layoutSetup.SetRectData (elementDataList.AsReadOnly (), showOnlyOutlineForBackgroundItems);
    }

    /// <summary>
    /// Sets each chased element's fill back to zero as it is disposed.
    /// </summary>
    private void DisposeChasedNotes () {
        ChasedNotesLayoutSetup.DisposeAllElements ((elem) => {
            var element = elem.GetComponent<ChaseVoiceNoteChasedElement>();
            element.Progress = 0f;
        }
        );
    }

    /// <summary>
    /// Root notes get a fixed label and chased notes get their HarmonyOffset.
    /// </summary>
    private void SetNoteLabels (List<TrainingPianoRollMidiValue> midiDataList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            RootNotesLayoutSetup.SetLabel (i, "Root");
            ChasedNotesLayoutSetup.SetLabel (i, midiDataList[i].HarmonyOffset.ToString());
        }
    }

    private void ColorizeRootNotes (List<TrainingPianoRollMidiValue> midiDataList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            RootNotesLayoutSetup.SetNoteColor (i, rootNoteColor);
        }
    }

    private void HideRequiredNotes (List<TrainingPianoRollMidiValue> midiDataList) {
        for (int i = 0; i < midiDataList.Count; i++) {
            ChasedNotesLayoutSetup.GetElementAtIndex (i).gameObject.SetActive (!midiDataList[i].IsHidden);
        }
    }

    #region EVALUATION UPDATE

    /// <summary>
    /// Moves the voice cursor. Its x follows the fill of the current note: anchorMin.x 0.2, width
    /// 0.3 and Progress 0.5 give 0.35, and it stays 0.5 when there is no element. Its y changes
    /// only when activity is above 0.7: with yMin 48 and height 24, pitch 60 maps to 12/24 = 0.5,
    /// and pitch 80 is clamped to 1.
    /// </summary>
    public void HandleVoiceEvaluationUpdate (VoiceEvaluationState state) {
        if (state.latestPitchCurvePointsMidi.Length <= 0 || state.latestPitchCurvePointsActivity.Length <= 0)
            return;

        var anchorMin = VoiceIndicatorRectTransform.anchorMin;
        var anchorMax = VoiceIndicatorRectTransform.anchorMax;
        float xCoord = .5f;

        var currentNoteElement = ChasedNotesLayoutSetup.GetElementAtIndex (waitForMidiIndex);

        if (currentNoteElement != null) {
            var chasedElement = currentNoteElement.GetComponent<ChaseVoiceNoteChasedElement>();
            float xWidth = currentNoteElement.anchorMax.x - currentNoteElement.anchorMin.x;
            xCoord = currentNoteElement.anchorMin.x + xWidth * (chasedElement.Progress);
        }

        anchorMin.x = xCoord;
        anchorMax.x = xCoord;

        activityIsAccepted = state.latestPitchCurvePointsActivity[0] > .7f;
        if (activityIsAccepted) {
            float midiValF = state.latestPitchCurvePointsMidi[0];
            float yCoordF = Mathf.Clamp (midiValF - visibleMidiArea.yMin, 0, visibleMidiArea.height) / visibleMidiArea.height;

            anchorMin.y = yCoordF;

            anchorMax.y = yCoordF;
        }

        // Both anchors are tweened with DOTween over AnimationTime, so the cursor glides instead
        // of jumping.
        VoiceIndicatorRectTransform.DOAnchorMin (anchorMin, AnimationTime);
        VoiceIndicatorRectTransform.DOAnchorMax (anchorMax, AnimationTime);
    }

    /// <summary>
    /// Advances the current note's fill by the real time since the previous event.
    /// </summary>
    public void HandleEventEvaluated (EventSuccessAndTiming eventSuccess) {
        var currentNoteElement = ChasedNotesLayoutSetup.GetElementAtIndex (waitForMidiIndex);
        var element = currentNoteElement.GetComponent<ChaseVoiceNoteChasedElement>();
        float deltaTime = (lastEvaluationTime < 0) ? 0f : Time.time - lastEvaluationTime;
        lastEvaluationTime = Time.time;

        float progress = 0f;

        // Matched time fills progress one to one. Missed time counts only once some progress
        // exists, and it drains at FailFactor: with 0.5 s of progress, a 0.5 s miss adds 0.5 to
        // failedRecognitionDuration and leaves 0.4 s.
        if (activityIsAccepted && eventSuccess.Success) {
            successRecognitionDuration += deltaTime;
            eventProgressDuration += deltaTime;
        } else if (eventProgressDuration > 0f) {
            failedRecognitionDuration += deltaTime;
            deltaTime *= FailFactor;
            eventProgressDuration = Mathf.Max (eventProgressDuration - deltaTime, 0f);
        }

        // The element was fetched before MidiNoteWasAccepted moves waitForMidiIndex, so the full
        // progress lands on the accepted note.
        if (eventProgressDuration >= eventTotalDuration) {
            MidiNoteWasAccepted ();
            progress = 1f;
        } else {
            progress = Mathf.Clamp01 (eventProgressDuration / eventTotalDuration);
        }

        element.Progress = progress;
    }

    #endregion
}
