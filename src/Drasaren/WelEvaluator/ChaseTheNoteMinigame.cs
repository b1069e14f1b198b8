/*
 * Runs a note-chasing singing exercise as a sequence of steps from ChaseTheMelodyData. Initialize
 * builds the exercise runner, two synths and two indicator pools, then GoToStep dispatches each
 * step: play notes, wait for the user to sing them, or both, while a harmony step holds root notes
 * and waits for their harmony pitches. As the VoiceExerciseRunner.IClient handed to the runner, it
 * receives HandleVoiceEvaluationUpdate, which moves the voice indicator, and HandleEventEvaluated,
 * which builds up hold time on the current target note. The activity flag set by the former is
 * read by the latter, so each evaluation uses the latest voice update. Once a note's hold time
 * reaches its duration, MidiNoteWasAccepted records stats and advances to the next note or step,
 * and after the last step the interactive event is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Initialize must run before any runner callback arrives, since data, the runner, the synths
    /// and the pools are all created there.
    /// </summary>
    public class ChaseTheNoteMinigame : MonoBehaviour, VoiceExerciseRunner.IClient
    {
        /// <summary>
        /// Each failed second removes only 0.2 seconds of earned progress, while the full failed
        /// time still counts toward failedRecognitionDuration.
        /// </summary>
        private const float FailFactor = 0.2f;
        /// <summary>
        /// Seconds for each DOTween anchor animation of the voice indicator.
        /// </summary>
        private const float AnimationTime = 0.1f;
        /// <summary>
        /// Duration and offset passed to each success indicator's animation from the accepted note
        /// element.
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
            

        private ChaseTheMelodyData data;

        /// <summary>
        /// Index into data.Steps of the step now running.
        /// </summary>
        private int currentStepIndex;
        /// <summary>
        /// Index within the current step's MidiInfo of the note the user must sing next; it also
        /// selects the chased layout element that shows progress and places the voice indicator
        /// horizontally.
        /// </summary>
        private int waitForMidiIndex;

        /// <summary>
        /// One StepStats per finished step; noteStatsBuffer gathers one NoteStats per accepted note
        /// and is packed into a StepStats and cleared when the step's last note is accepted.
        /// </summary>
        private readonly List<StepStats> stepStatsBuffer = new List<StepStats>();
        private readonly List<NoteStats> noteStatsBuffer = new List<NoteStats>();

        /// <summary>
        /// MIDI area shown on screen: yMin is the lowest visible note and height the span in
        /// semitones, used to normalize pitch and given to every layout as its VisibleRect.
        /// </summary>
        private Rect visibleMidiArea;
        /// <summary>
        /// Seconds the current target must be held (its note duration), and the progress earned
        /// toward it; reaching the total accepts the note.
        /// </summary>
        private float eventTotalDuration;
        private float eventProgressDuration;
        /// <summary>
        /// Raw success and failure seconds for the current note, reset per note and stored in its
        /// NoteStats.
        /// </summary>
        private float successRecognitionDuration;
        private float failedRecognitionDuration;
        /// <summary>
        /// Time of the previous event evaluation, with -1 meaning none yet, so the first evaluation
        /// after a wait begins adds zero time.
        /// </summary>
        private float lastEvaluationTime = -1f;
        /// <summary>
        /// Set by each voice update; an evaluated event counts as success only if this is true.
        /// </summary>
        private bool activityIsAccepted;
        private VoiceExerciseRunner exerciseRunner;

        /// <summary>
        /// synth plays timed notes and sustainedSynth holds notes until AllNotesOff, so stopping
        /// held notes leaves timed ones untouched.
        /// </summary>
        private ISynth synth;
        private ISynth sustainedSynth;
        private ObjectPool<ChaseVoiceNoteIndicator> singleNoteSuccessIndicatorPool;
        private ObjectPool<ChaseVoiceNoteIndicator> melodySuccessIndicatorPool;

        /// <summary>
        /// The runner is released first, held notes are silenced before the synths are disposed,
        /// and any playback coroutines are stopped.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Disposable.SafeDispose(ref exerciseRunner);
            StopSustainedMidiNotes();
            DisposeSynth();
            StopAllCoroutines();
        }

        /// <summary>
        /// An ArgumentException from the runner's constructor is logged as a warning instead of
        /// propagating, so Initialize still goes on to build the synths and start step 0.
        /// </summary>
        private void CreateExerciseRunner(WelEvaluator evaluator)
        {
            try
            {
                Disposable.SafeAssign(ref exerciseRunner, () => new VoiceExerciseRunner(evaluator, this));
            }
            catch (ArgumentException ex)
            {
                Debug.LogWarning(ex.ToString());
            }
        }

        #region Object Pools

        private ChaseVoiceNoteIndicator GetSingleNoteSuccessIndicator()
        {
            return GetIndicatorFromPrefab(SingleNoteSuccessIndicatorPrefab);
        }

        private ChaseVoiceNoteIndicator GetMelodySuccessIndicator()
        {
            return GetIndicatorFromPrefab(MelodySuccessIndicatorPrefab);
        }

        /// <summary>
        /// Creates an inactive instance under SuccessIndicatorsParent; the pools use this as their
        /// factory, so new items start hidden.
        /// </summary>
        private ChaseVoiceNoteIndicator GetIndicatorFromPrefab(ChaseVoiceNoteIndicator prefab)
        {
            var instance = InstantiateExtensions.InstantiateAndPrepare(SuccessIndicatorsParent, prefab);
            instance.gameObject.SetActive(false);

            return instance;
        }

        /// <summary>
        /// Pooled indicators are active only while spawned; ReturnIndicatorToPool deactivates them
        /// again.
        /// </summary>
        private ChaseVoiceNoteIndicator SpawnFromPool(ObjectPool<ChaseVoiceNoteIndicator> pool)
        {
            var instance = pool.Get();
            instance.gameObject.SetActive(true);

            return instance;
        }

        private void ReturnIndicatorToPool(ChaseVoiceNoteIndicator instance, ObjectPool<ChaseVoiceNoteIndicator> pool)
        {
            instance.gameObject.SetActive(false);
            pool.Return(instance);
        }

        #endregion Object Pools

        #region Setup and Update

        /// <summary>
        /// The visible MIDI area is computed once here, so every step's layout uses the same
        /// vertical range; GoToStep(0) then starts the first step.
        /// </summary>
        public void Initialize(ChaseTheMelodyData data, WelEvaluator evaluator)
        {
            this.data = data;

            currentStepIndex = 0;
            visibleMidiArea = data.GetVisibleMidiNoteArea(0f, 0f);

            CreateExerciseRunner(evaluator);

            InitializeSynth();

            singleNoteSuccessIndicatorPool = new ObjectPool<ChaseVoiceNoteIndicator>(GetSingleNoteSuccessIndicator, 2);
            melodySuccessIndicatorPool = new ObjectPool<ChaseVoiceNoteIndicator>(GetMelodySuccessIndicator);

            GoToStep(0);
        }

        /// <summary>
        /// Moves the voice indicator horizontally along the target element's progress, and
        /// vertically to the sung pitch when activity is high enough.
        /// </summary>
        public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
        {
            // Without both a pitch point and an activity value nothing moves, and
            // activityIsAccepted keeps its previous value.
            if (state.latestPitchCurvePointsMidi.Length <= 0 || state.latestPitchCurvePointsActivity.Length <= 0)
            {
                return;
            }

            var recordingAnchorMin = VoiceIndicatorRectTransform.anchorMin;
            var recordingAnchorMax = VoiceIndicatorRectTransform.anchorMax;

            // set overall horizontal position

            var normalizedX = 0.5f;

            // x sits inside the target element's anchor span in proportion to its Progress; e.g.
            // anchors 0.2 to 0.4 with Progress 0.5 give x = 0.3. Without an element the indicator
            // stays centered at 0.5.
            var targetElement = ChasedNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);
            if (targetElement != null)
            {
                var width = targetElement.RectTransform.anchorMax.x - targetElement.RectTransform.anchorMin.x;
                normalizedX = targetElement.RectTransform.anchorMin.x + width * targetElement.Progress;
            }

            // Both anchors get the same x and y, so the indicator is tweened as a point.
            recordingAnchorMin.x = normalizedX;
            recordingAnchorMax.x = normalizedX;

            // update vertical position if needed

            activityIsAccepted = state.latestPitchCurvePointsActivity[0] > 0.7;

            // At activity 0.7 or below the y anchors keep their previous values, so the indicator
            // only moves sideways.
            if (activityIsAccepted)
            {
                var noteValue = state.latestPitchCurvePointsMidi[0];
                // Pitch is clamped into the visible area, then normalized; e.g. yMin 48 and height
                // 24 with MIDI 60 give (60 - 48) / 24 = 0.5, and any pitch below 48 pins to 0.
                var normalizedY = Mathf.Clamp(noteValue - visibleMidiArea.yMin, 0f, visibleMidiArea.height);
                normalizedY = normalizedY / visibleMidiArea.height;
                
                recordingAnchorMin.y = normalizedY;
                recordingAnchorMax.y = normalizedY;
            }

            // apply changes after animation

            VoiceIndicatorRectTransform.DOAnchorMin(recordingAnchorMin, AnimationTime);
            VoiceIndicatorRectTransform.DOAnchorMax(recordingAnchorMax, AnimationTime);
        }

        /// <summary>
        /// Adds the time since the previous evaluation to the current note's progress, or drains
        /// progress on failure, and accepts the note once progress reaches its duration.
        /// </summary>
        public void HandleEventEvaluated(EventSuccessAndTiming eventSuccessAndTiming)
        {
            // Fetched before MidiNoteWasAccepted can advance waitForMidiIndex, so the final
            // Progress lands on the note just evaluated.
            var element = ChasedNotesLayoutSetup.GetElementAtIndex(waitForMidiIndex);

            var deltaTime = lastEvaluationTime < 0 ? 0 : Time.time - lastEvaluationTime;
            lastEvaluationTime = Time.time;

            var currentProgress = 0f;

            // Success needs both a passing evaluation and accepted activity from the latest voice
            // update.
            if (activityIsAccepted && eventSuccessAndTiming.Success)
            {
                successRecognitionDuration += deltaTime;
                eventProgressDuration += deltaTime;
            }
            else if (eventProgressDuration > 0f)
            {
                // Failure only drains progress already earned; with zero progress failed time is
                // not counted. E.g. total 1 s, progress 0.5 s and a failed 0.1 s interval leave
                // 0.5 - 0.02 = 0.48 s.
                failedRecognitionDuration += deltaTime;
                deltaTime *= FailFactor;
                
                eventProgressDuration = Mathf.Max(eventProgressDuration - deltaTime, 0f);
            }

            // Progress is set straight to 1 because acceptance may already have reset the counters
            // for the next note.
            if (eventProgressDuration >= eventTotalDuration)
            {
                MidiNoteWasAccepted();
                currentProgress = 1.0f;
            }
            else
            {
                currentProgress = Mathf.Clamp01(eventProgressDuration / eventTotalDuration);
            }

            element.Progress = currentProgress;
        }

        #endregion Setup and Update
    
        #region Gameplay

        /// <summary>
        /// Both synths are created only once; if either already exists nothing is recreated.
        /// </summary>
        private void InitializeSynth()
        {
            if (synth != null || sustainedSynth != null)
            {
                return;
            }

            synth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.HarmonicVoice, 2);
            sustainedSynth = SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.HarmonicVoice, 2);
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
        /// Every played note hides the voice indicator, shows only the chased layout and pauses
        /// evaluation; StartWaitingForMidiNotes resumes it when singing begins. Sustained notes
        /// start with NoteOn and ring until AllNotesOff, while others last data.Duration seconds.
        /// </summary>
        private void PlayMidiNote(MidiNoteData data, bool sustained = false)
        {
            if (synth == null)
            {
                Debug.LogError("Could not play midi note. Synthethizer is not initialized.");
                return;
            }

            SetUIElementsVisibility(false, true, false);

            exerciseRunner.PauseEvaluating();

            var midiNote = data.GetMidi();

            if (sustained)
            {
                sustainedSynth.NoteOn(midiNote, 1f);
            }
            else
            {
                synth.PlayMidiNote(midiNote, TimeSpan.Zero, TimeSpan.FromSeconds(data.Duration));
            }
        }

        /// <summary>
        /// Starts every note of the list on sustainedSynth in one pass, so they sound together.
        /// </summary>
        private void PlaySustainedMidiNote(List<MidiNoteData> notes)
        {
            for (int i = 0; i < notes.Count; ++i)
            {
                var midiNote = notes[i];
                PlayMidiNote(midiNote, true);
            }
        }

        private void StopSustainedMidiNotes()
        {
            if (sustainedSynth == null)
            {
                return;
            }

            sustainedSynth.AllNotesOff();
        }

        /// <summary>
        /// Plays the notes one after another, waiting each note's Duration, then advances; with an
        /// empty list it advances at once.
        /// </summary>
        private IEnumerator PlayMidiNoteAction(List<MidiNoteData> notes)
        {
            for (int i = 0; i < notes.Count; ++i)
            {
                var note = notes[i];
                PlayMidiNote(note, false);

                yield return new WaitForSeconds(note.Duration);
            }

            NextStep();
        }

        /// <summary>
        /// Highlights chased element i for each note as it plays, so the layout from
        /// SetupVisibleMidiNotes must already hold an element per note; afterwards the user is
        /// asked to sing the same notes.
        /// </summary>
        private IEnumerator PlayAndWaitForMidiNoteAction(List<MidiNoteData> notes)
        {
            if (notes.Count > 0)
            {
                for (int i = 0; i < notes.Count; ++i)
                {
                    var note = notes[i];
                    PlayMidiNote(note, false);

                    ChasedNotesLayoutSetup.GetElementAtIndex(i).GetComponent<ChaseVoiceNoteChasedElement>().Highlight(note.Duration);
                    yield return new WaitForSeconds(note.Duration);
                }

                StartWaitingForMidiNotes(notes);
            }
        }

        /// <summary>
        /// An empty list skips straight to the next step. Otherwise the waiting UI is shown, the
        /// evaluation clock is reset, evaluation resumes and the first note becomes the target.
        /// </summary>
        private void StartWaitingForMidiNotes(List<MidiNoteData> notes, bool isHarmonyCollection = false)
        {
            if (notes.Count <= 0)
            {
                NextStep();
            }
            else
            {
                SetUIElementsVisibility(true, true, !isHarmonyCollection, isHarmonyCollection);

                lastEvaluationTime = -1;
                exerciseRunner.ResumeEvaluating();

                waitForMidiIndex = 0;

                StartWaitingForMidiNote(notes[waitForMidiIndex], isHarmonyCollection);
            }
        }

        /// <summary>
        /// Resets the per-note counters and hands the runner the pitch and duration to detect.
        /// </summary>
        private void StartWaitingForMidiNote(int midiNote, float noteDuration)
        {
            eventTotalDuration = noteDuration;
            eventProgressDuration = 0;
            successRecognitionDuration = 0;
            failedRecognitionDuration = 0;

            exerciseRunner.SetupMidiNodeToDetect(midiNote, noteDuration);
        }

        private void StartWaitingForMidiNote(MidiNoteData note, bool isHarmony = false)
        {
            // A harmony step targets the note's harmony pitch rather than its root.
            var midiNote = isHarmony ? note.GetHarmonyMidi() : note.GetMidi();
            var noteDuration = note.Duration;

            StartWaitingForMidiNote(midiNote, noteDuration);
        }

        /// <summary>
        /// Records the note's stats, then either targets the next note of the step with a
        /// single-note indicator, or closes the step into StepStats, pauses evaluation and moves on
        /// with a melody indicator; the indicator animates from the accepted element either way.
        /// </summary>
        private void MidiNoteWasAccepted()
        {
            // Captured before waitForMidiIndex changes or the next step rebuilds the layout.
            var successIndicatorIcon = ChasedNotesLayoutSetup
                                            .GetElementAtIndex(waitForMidiIndex)
                                            .RectTransform;

            var noteStats = new NoteStats(successRecognitionDuration, failedRecognitionDuration);
            noteStatsBuffer.Add(noteStats);

            var nextMidiIndex = waitForMidiIndex + 1;
            var currentStep = data.Steps[currentStepIndex];
            ObjectPool<ChaseVoiceNoteIndicator> currentPool;

            if (nextMidiIndex < currentStep.MidiInfo.Count)
            {
                currentPool = singleNoteSuccessIndicatorPool;
                waitForMidiIndex = nextMidiIndex;

                // Harmony steps keep targeting harmony pitches for every later note.
                StartWaitingForMidiNote(currentStep.MidiInfo[nextMidiIndex], currentStep.Type == ChaseNoteStepType.PlayHarmonyAndWaitTarget);
            }
            else
            {
                currentPool = melodySuccessIndicatorPool;

                var stepStats = new StepStats(noteStatsBuffer.ToArray());
                stepStatsBuffer.Add(stepStats);

                noteStatsBuffer.Clear();

                waitForMidiIndex = 0;

                lastEvaluationTime = -1;
                exerciseRunner.PauseEvaluating();

                // Finishing the last note of a step moves on through NextStep, which ends the
                // interactive event after the final step.
                NextStep();
            }

            // The completion callback returns the indicator to the same pool it came from.
            var successIndicator = SpawnFromPool(currentPool);
            successIndicator.AnimateFromRectTransform(successIndicatorIcon, IndicatorAnimatedOffset, IndicatorAnimationTime, () =>
            {
                ReturnIndicatorToPool(successIndicator, currentPool);
            });
        }

        /// <summary>
        /// Held harmony notes are stopped before any step change; after the last step the step
        /// stats are dropped and the interactive event is cancelled.
        /// </summary>
        private void NextStep()
        {
            StopSustainedMidiNotes();

            var nextStepIndex = currentStepIndex + 1;

            if (nextStepIndex < data.Steps.Count)
            {
                GoToStep(nextStepIndex);
            }
            else
            {
                stepStatsBuffer.Clear();
                InteractiveVideoMenuPage.Instance.CancelEvent();  
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored. Wait-type steps lay out their notes before waiting, so
        /// later element lookups by index find them.
        /// </summary>
        private void GoToStep(int index)
        {
            if (index < 0 || index >= data.Steps.Count)
            {
                return;
            }

            currentStepIndex = index;

            var step = data.Steps[currentStepIndex];

            switch (step.Type)
            {
                case ChaseNoteStepType.PlayMidi:
                    StartCoroutine(PlayMidiNoteAction(step.MidiInfo));
                    break;

                case ChaseNoteStepType.WaitForMidi:
                    SetupVisibleMidiNotes(step.MidiInfo);
                    StartWaitingForMidiNotes(step.MidiInfo);
                    break;

                case ChaseNoteStepType.PlayAndWaitForMidi:
                    SetupVisibleMidiNotes(step.MidiInfo);
                    StartCoroutine(PlayAndWaitForMidiNoteAction(step.MidiInfo));
                    break;

                case ChaseNoteStepType.PlayHarmonyAndWaitTarget:
                    // Starting the held notes pauses evaluation through PlayMidiNote, so this must
                    // come before StartWaitingForMidiNotes, which resumes it.
                    PlaySustainedMidiNote(step.MidiInfo);
                    SetupHarmonyMidiNotes(step.MidiInfo);
                    StartWaitingForMidiNotes(step.MidiInfo, true);
                    break;
            }
        }
        
        /// <summary>
        /// Zeroes both static transposition offsets on VoiceEvaluator.
        /// </summary>
        private void ResetTransposingData()
        {
            VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
            VoiceEvaluator.ExerciseTranspositionSemitones = 0;
        }

        #endregion Gameplay

        #region UI

        /// <summary>
        /// The root-note layout's visibility follows harmonyCollectionVisible.
        /// </summary>
        private void SetUIElementsVisibility(bool voiceIndicatorVisible, bool chasedMelodyVisible, bool rootMelodyVisible, bool harmonyCollectionVisible = false)
        {
            VoiceIndicatorRectTransform.gameObject.SetActive(voiceIndicatorVisible);
            ChasedNotesLayoutSetup.gameObject.SetActive(chasedMelodyVisible);
            RootNotesLayoutSetup.gameObject.SetActive(harmonyCollectionVisible);
        }

        /// <summary>
        /// Hiding notes marked IsHidden must follow the layout step, so that the elements already
        /// exist.
        /// </summary>
        private void SetupVisibleMidiNotes(List<MidiNoteData> notes)
        {
            var visibleNoteRects = CreateVisibleNoteRectList(notes);
            SetupLayoutAgents(visibleNoteRects);

            HideRequiredNotes(notes);
        }

        private void SetupHarmonyMidiNotes(List<MidiNoteData> notes)
        {
            var rootNoteRects = new List<Rect>();
            var chasedNoteRects = new List<Rect>();

            CreateHarmonyNoteRectLists(notes, rootNoteRects, chasedNoteRects);
            SetupLayoutAgents(rootNoteRects, chasedNoteRects);
        }

        /// <summary>
        /// Root and harmony rects share index i and all start at x 0, each as wide as its duration
        /// and one semitone tall.
        /// </summary>
        private void CreateHarmonyNoteRectLists(List<MidiNoteData> notes, List<Rect> rootNoteRects, List<Rect> chasedNoteRects)
        {
            for (int i = 0; i < notes.Count; ++i)
            {
                var data = notes[i];

                var midiNote = data.GetMidi();
                var harmonyNote = data.GetHarmonyMidi();

                var rootNoteRect = new Rect(0f, midiNote, data.Duration, 1f);
                var chasedNoteRect = new Rect(0f, harmonyNote, data.Duration, 1f);

                rootNoteRects.Add(rootNoteRect);
                chasedNoteRects.Add(chasedNoteRect);
            }
        }

        /// <summary>
        /// Notes are placed end to end: x is the sum of earlier durations, y the MIDI number,
        /// height one semitone. E.g. durations 0.5 and 1 give rects at x 0 and 0.5.
        /// </summary>
        private List<Rect> CreateVisibleNoteRectList(List<MidiNoteData> notes)
        {
            var visibleNoteRects = new List<Rect>();

            var noteX = 0f;

            for (int i = 0; i < notes.Count; ++i)
            {
                var data = notes[i];
                var midiNote = data.GetMidi();
                var visibleRect = new Rect(noteX, midiNote, data.Duration, 1f);

                visibleNoteRects.Add(visibleRect);
                noteX += data.Duration;
            }

            return visibleNoteRects;
        }

        /// <summary>
        /// Only the chased layout is cleared first; both layouts then receive their rects.
        /// </summary>
        private void SetupLayoutAgents(List<Rect> rootNoteRects, List<Rect> chasedNoteRects)
        {
            DisposeChasedNotes();

            SetupLayoutAgent(ChasedNotesLayoutSetup, chasedNoteRects, true);
            SetupLayoutAgent(RootNotesLayoutSetup, rootNoteRects, true);
        }

        private void SetupLayoutAgents(List<Rect> visibleNoteRects)
        {
            DisposeChasedNotes();

            SetupLayoutAgent(ChasedNotesLayoutSetup, visibleNoteRects, true);
        }

        /// <summary>
        /// Every shown call passes addPadding true, and every layout shares visibleMidiArea as its
        /// VisibleRect.
        /// </summary>
        private void SetupLayoutAgent(ChaseVoiceNoteLayoutSetup layoutSetup, List<Rect> rects, bool addPadding)
        {
            layoutSetup.VisibleRect = visibleMidiArea;
            layoutSetup.SetRectData(rects.AsReadOnly(), addPadding);
        }

        /// <summary>
        /// Clears the chased elements, resetting each one's Progress to 0 as it goes.
        /// </summary>
        private void DisposeChasedNotes()
        {
            ChasedNotesLayoutSetup.DisposeAllElements(element => element.Progress = 0f);
        }
            
        /// <summary>
        /// Expects element i to exist for every note.
        /// </summary>
        private void HideRequiredNotes(List<MidiNoteData> notes)
        {
            for (int i = 0; i < notes.Count; ++i)
            {
                ChasedNotesLayoutSetup.GetElementAtIndex(i).gameObject.SetActive(!notes[i].IsHidden);
            }
        }

        #endregion UI
    }
}
