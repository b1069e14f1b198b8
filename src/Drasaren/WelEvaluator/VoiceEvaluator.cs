/*
 * Scores sung notes against the exercise's target notes and turns each new analysis frame into
 * pitch curve points, intonation errors and an activity value for display. CallUpdateEvaluatorFor
 * runs per analysis frame: it limits the pitch tracker to the pitch funnels of the active events,
 * backtracks the last ten voiced pitch indices, stores them into the ring of evaluation frames and
 * queues the shared VoiceEvaluationState to the feedback GUI. EvaluateNote then reads those stored
 * pitch indices for the scored event, estimating the sung MIDI value over a time window and
 * checking it against duration-based and time-based tolerance funnels. The resulting score,
 * singing time and reject reason are written onto the event. IgnoreOctave and both transposition
 * settings are static, so every instance shares them.
 */
using System;
using System.Linq;
using Drasaren.DSPUtilities;
using Drasaren.VectorToolsAPI;
using UnityEngine;
using UniRx;
using System.Collections.Generic;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates sung notes against the targets of the exercise and calculates pitch curve points,
    /// intonation errors and singing activity for pitch curve visualization.
    /// </summary>
    public class VoiceEvaluator
    {
        /// <summary>
        /// IgnoreOctave will make the tonality evaluation ignore octaves. 
        /// That is, singing high or low will not make the tonality evaluation be false, and intonation errors are calculated disregarding octaves.
        /// </summary>
        public static bool IgnoreOctave = false;

        /// <summary>
        /// Shared feature object: UpdateLatestPitchCurvePoints fills its per-point arrays,
        /// CallUpdateEvaluatorFor queues it to the GUI, and DetermineResultSingingTime reads its
        /// newest smoothed activity.
        /// </summary>
        VoiceEvaluationState _foundFeatures;
        PitchTracker _pitchTracker;
        /// <summary>
        /// Receives the pitch tracker's backtracked pitch indices for the ten most recent frames,
        /// oldest first; its length sets how many frames are refreshed per update.
        /// </summary>
        int[] _latestAnalysisFramesVoiced;

        /// <summary>
        /// Activity above which the singer is considered to be singing.
        /// </summary>
        public const float ActivityAcceptanceThreshold = 0.7f;

        const int numberOfLatestPitchCurvePoints = 11;

        /// <summary>
        /// Half-width of the median window used to smooth activity, and the lag at which
        /// development data is recorded for a frame.
        /// </summary>
        internal const int numberOfFramesForActivityEstimation = 5;

        /// <summary>
        /// Event awaited in waitForNote mode; compared by reference so that waiting progress
        /// restarts when a different event object becomes the target.
        /// </summary>
        EvaluatorEvent _currentlyEvaluatedDynamicEvent;
        /// <summary>
        /// Analysis frame index at the end of the previous EvaluateNote call; null until the first
        /// call completes, which makes TimeHasPassedSinceSmoothing fall back to MinDuration.
        /// </summary>
        int? _latestAnalysisFrameInteger;

        /// <summary>
        /// Fraction of elapsed time removed from waiting progress when the singer appears to
        /// hesitate.
        /// </summary>
        const float WaitingTimeDecay = 0.2f;

        /// <summary>
        /// Fifteen-slot history of unsmoothed activity: the newest ten slots are recomputed every
        /// frame, and the oldest five keep values shifted in from earlier frames, giving the median
        /// filter context.
        /// </summary>
        float[] _latestPitchCurvePointsActivity;
        int[] _latestPitchCurvePointsVotes;
        float[] _votesFromLatestPitchCurvePoints;

        /// <summary>
        /// Share of a note's duration, capped by _timeForStartingSinging, that is skipped at the
        /// onset before the sung pitch counts.
        /// </summary>
        const float StartPortionOfNote = 0.3f;
        const float UpperToleranceForLongNotes = 0.6f;
        /// <summary>
        /// Share of the duration at which the averaging window of a note ends in EstimateSungMidi
        /// and CalculateIntonationError.
        /// </summary>
        const float EndPortionOfNote = 0.7f;

        /// <summary>
        /// Funnel lists are built lazily and reused between calls to avoid reallocating on every
        /// frame.
        /// </summary>
        List<FunnelPoint> _tolerancesForAllowedSongStart;
        List<FunnelPoint> _intonationTestFunnel;
        List<FunnelPoint> _pitchCurveFunnel;

        /// <summary>
        /// Exponentially smoothed processed and raw salience at the tracked pitch;
        /// MeasureSignalActivity advances them once per call, which is ten times per new frame.
        /// </summary>
        float _smoothedSalience;
        float _smoothedRawSalience;
        /// <summary>
        /// Per-hop decay factor of the exponential smoothing, chosen so that weight halves every
        /// 0.25 seconds.
        /// </summary>
        readonly float _exponentialWeightingDecayMultiplier;

        const float LowFrequencyLimitHz = 400f;
        const float HighFrequencyLimitHz = 2000f;

        TimeSpan _timeProgressedInWaitingMode = TimeSpan.Zero;
        /// <summary>
        /// Pitch curve points near the newest frame can still change, so waiting progress is
        /// allowed to finish when the event end is this close.
        /// </summary>
        readonly TimeSpan _timeLimitationForPitchCurveSmoothingApproximation = TimeSpan.FromSeconds(0.15);
        readonly TimeSpan _timeForStartingSinging = TimeSpan.FromSeconds(0.2f);
        readonly TimeSpan _timeForIntonationNarrowing = TimeSpan.FromSeconds(0.4);

        /// <summary>
        /// Prior weight given to the pitch tracker's funnel; IgnoreOctave replaces it with 1 in
        /// CallUpdateEvaluatorFor.
        /// </summary>
        internal static float FunnelPriorWeight = 0.9f;
        /// <summary>
        /// Minimum salience-weighted ratio of salience to frame maximum for a pitch estimate to
        /// count as clear.
        /// </summary>
        internal static float RelativeSalienceThreshold = 0.9f;
        /// <summary>
        /// Smallest singing time treated as real singing, and the floor for the shrinking duration
        /// search.
        /// </summary>
        static readonly TimeSpan MinDuration = TimeSpan.FromSeconds(0.01);

        /// <summary>
        /// Sets the static FrameHopSeconds, so the last constructed instance decides its value for
        /// all instances.
        /// </summary>
        public VoiceEvaluator(WelEvaluator evaluatorInstance)
        {
            FrameHopSeconds = evaluatorInstance.hopSize / evaluatorInstance.sampleRate;
            _pitchTracker = new PitchTracker(FrameHopSeconds, 7);
            // Example: with a hop of 0.01 seconds the factor is 0.5^0.04, about 0.973, so a
            // sample's weight halves after 25 hops.
            _exponentialWeightingDecayMultiplier = (float)System.Math.Pow(0.5, FrameHopSeconds / 0.25);
            _foundFeatures = new VoiceEvaluationState();
            PitchCurveTranspositionSemitones = 0;
            // The three fifteen-slot arrays feed ApplySmoothingToHistoryOfPitchCurvePoints, which
            // logs an error unless the history is at least five slots longer than the output.
            _latestAnalysisFramesVoiced = new int[10];
            _latestPitchCurvePointsActivity = new float[15];
            _latestPitchCurvePointsVotes = new int[15];
            _votesFromLatestPitchCurvePoints = new float[15];
        }

        // Visualization settings
        public static int PitchCurveTranspositionSemitones { get; set; }

        /// <summary>
        /// Shifts the target notes; every target MIDI value in this file adds it before comparison.
        /// </summary>
        public static int ExerciseTranspositionSemitones { get; set; }

        /// <summary>
        /// Duration of one analysis hop in seconds, derived from hopSize and sampleRate.
        /// </summary>
        public static float FrameHopSeconds { get; private set; }

        /// <summary>
        /// Instance accessor for PitchCurveTranspositionSemitones.
        /// </summary>
        public int PitchCurveTranspositionSemitonesInstance
        {
            // Writes go to the static property, so every instance sees the change.
            get { return PitchCurveTranspositionSemitones; }
            set { PitchCurveTranspositionSemitones = value; }
        }

        // Additionally, exercise itself can be transposed by below. Note that
        // it affects target notes.
        public int ExerciseTranspositionSemitonesInstance
        {
            get { return ExerciseTranspositionSemitones; }
            set { ExerciseTranspositionSemitones = value; }
        }

        /// <summary>
        /// Allow or reject singing based on whether it matches to exercise.
        /// </summary>
        /// <param name="exerciseEvaluationTimeInFrames"></param>
        /// <param name="evaluationMode"></param>
        /// <param name="userInputType"></param>
        /// <param name="feedbackStatusOfEvent"></param>
        /// <param name="evaluatorInstance"></param>
        public void EvaluateNote(
            int exerciseEvaluationTimeInFrames, 
            EvaluationMode evaluationMode,
            UserInputType userInputType,
            ref int feedbackStatusOfEvent,
            WelEvaluator evaluatorInstance)
        {
            // An unsupported mode is only logged; evaluation still proceeds with it.
            if (evaluationMode != EvaluationMode.waitForNote &&
                evaluationMode != EvaluationMode.performingExercise)
            {
                Debug.LogError("Unsupported evaluation mode " + evaluationMode);
            }

            // Must run before evaluation, since it resets waiting progress that EstimateSungMidi
            // and DetermineResultSingingTime read.
            HandleChangeOfTarget(exerciseEvaluationTimeInFrames, evaluationMode, evaluatorInstance);

            if (userInputType == UserInputType.Audio) {
                EvaluateNoteWithMic(exerciseEvaluationTimeInFrames, evaluationMode, ref feedbackStatusOfEvent, evaluatorInstance);
            }
            else {
                Debug.LogError("VoiceEvaluator.EvaluateNote does not support input type " + userInputType);
                return;
            }
            
            // Recorded after evaluation so that the next call can measure how many frames passed
            // since this one; the early return for non-audio input skips this update.
            _latestAnalysisFrameInteger = evaluatorInstance.analysisFrameInteger;
        }

        /// <summary>
        /// In waitForNote mode tracks which event is awaited and zeroes the waiting progress
        /// whenever the target event object changes; in any other mode it drops the target and
        /// zeroes the progress.
        /// </summary>
        void HandleChangeOfTarget(int exerciseEvaluationTimeInFrames, EvaluationMode evaluationMode, WelEvaluator evaluatorInstance)
        {
            if (evaluationMode == EvaluationMode.waitForNote)
            {
                EvaluatorEvent newTargetEvent = evaluatorInstance.eventsOfScore[exerciseEvaluationTimeInFrames];
                if (_currentlyEvaluatedDynamicEvent == null ||
                    !object.ReferenceEquals(_currentlyEvaluatedDynamicEvent, newTargetEvent))
                {
                    _currentlyEvaluatedDynamicEvent = newTargetEvent;
                    _timeProgressedInWaitingMode = TimeSpan.Zero;
                }
            } else
            {
                _currentlyEvaluatedDynamicEvent = null;
                _timeProgressedInWaitingMode = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Both properties write shared statics, so this resets transposition for all instances.
        /// </summary>
        public void ResetTransposition()
        {
            ExerciseTranspositionSemitonesInstance = 0;
            PitchCurveTranspositionSemitonesInstance = 0;
        }

        /// <summary>
        /// Result is decided in stages: it returns early until the start portion of the note has
        /// elapsed, estimates the closest sung pitch, and writes a verdict only once the whole
        /// window has elapsed or the pitch has already left the intonation funnel. In waitForNote
        /// mode both time gates pass at once.
        /// </summary>
        void EvaluateNoteWithMic(
            int exerciseEvaluationTimeInFrames, 
            EvaluationMode evaluationMode,
            ref int feedbackStatusOfEvent,
            WelEvaluator evaluatorInstance)
        {
            EvaluatorEvent evaluatedEvent = evaluatorInstance.eventsOfScore[exerciseEvaluationTimeInFrames];

            // In performingExercise mode this holds back evaluation until min(0.2 s, 30% of the
            // duration) plus the evaluation tolerance has passed since onset.
            if (!VerifyEvenAvailabilityConditionAndSetUpOnsetTimeAndPitch(evaluatedEvent, evaluationMode, evaluatorInstance))
                return;

            // Marks the event as not validated before any verdict; only the accepting branch later
            // sets a passing score.
            evaluatedEvent.SetValidatedForMic(false);

            int targetMidi = evaluatedEvent.getSingleNoteMIDIValue(evaluatorInstance.vclefActual) + ExerciseTranspositionSemitones;
            // The valid range is vMinMidi through vMinMidi + vNumBanks - 1. Out-of-range targets
            // are logged and not evaluated, since a later vFrequencyMases lookup uses the same offset.
            if (!IsInVoiceRange(targetMidi, evaluatorInstance))
            {
                Debug.LogWarning("Target midi " + targetMidi + " is outside evaluator range after transposing by " + ExerciseTranspositionSemitones);
                return;
            }

            // Notes longer than the evaluation cap are judged only on their first capped part.
            TimeSpan durationToEvaluate = TimeExtensions.Min(evaluatedEvent.Duration, ScoreState.voiceNoteEvalWindowCap);

            TimeSpan bestSingingTimeStamp;
            float extremumActivity,
                extremumAchievedGoodChoir;
            // Keeps the unshifted value for extremumSungMidi, while the octave-folded copy below
            // is used for all tolerance tests.
            float extremumSungMidiModified = FindMinimumDistanceFromTargetNote(
                out extremumActivity, out extremumAchievedGoodChoir, out bestSingingTimeStamp,
                evaluatedEvent.OnsetTime, durationToEvaluate, targetMidi, evaluationMode, evaluatorInstance);
            float extremumSungMidi = extremumSungMidiModified;

            if (IgnoreOctave)
                extremumSungMidiModified = TransposeToTargetNoteOctave(extremumSungMidiModified, targetMidi);

            // True once the whole evaluation window plus tolerance has passed since onset, or
            // always in waitForNote mode.
            bool notePassesSingingOfStartTest = PassesSingingStartTest(evaluatedEvent, evaluationMode, evaluatorInstance);

            bool noteFailsIntonationTests = FailsIntonationTests(
                evaluatedEvent, targetMidi, extremumSungMidiModified, evaluationMode, evaluatorInstance);

            // Neither condition holds means the note is still in progress and within the funnel,
            // so no verdict is written yet.
            if (!notePassesSingingOfStartTest && !noteFailsIntonationTests)
                return;

            evaluatedEvent.extremumSungMidi = extremumSungMidi;
            // The activity threshold depends on the pitch actually sung, taken without the display
            // transposition.
            float transpositionArtifactSetting = WelEvaluator.SalienceRatioThresholdForMidi(
                (sbyte)(Mathf.RoundToInt(extremumSungMidi) - PitchCurveTranspositionSemitones));
            // A pass needs the pitch inside the duration tolerance, a clear dominant pitch and
            // activity above the pitch-dependent threshold.
            bool passedDurationTest =
                    PassesDurationVerificationTest(extremumSungMidiModified, targetMidi, bestSingingTimeStamp) &&
                    extremumAchievedGoodChoir > RelativeSalienceThreshold &&
                    extremumActivity > transpositionArtifactSetting;

            // In performingExercise mode the timestamp equals the evaluation window, so acceptance
            // there depends only on passedDurationTest; in waitForNote mode the waiting progress
            // must also reach the window.
            if (passedDurationTest && bestSingingTimeStamp >= durationToEvaluate)
            {
                // A passing note is credited in full: score 100, singing time equal to the whole
                // duration and no reject reason.
                evaluatedEvent.lastContinuousMatch = evaluatedEvent.OnsetTime;
                evaluatedEvent.singingScore = 100.0f;
                evaluatedEvent.singingTime = evaluatedEvent.Duration;
                evaluatedEvent.rejectReasonCode = 0;
                evaluatedEvent.exEventRejectReason = ExEventRejectReason.none;
                evaluatedEvent.extremumActivity = 1.0f;
                feedbackStatusOfEvent = 0;
            }
            else
            {
                ExEventRejectReason failureReason;
                // Reasons are checked in priority order: low activity first, then a matching pitch
                // held for part of the window, and tonality for everything else.
                if (!(extremumActivity > transpositionArtifactSetting))
                    failureReason = ExEventRejectReason.micLevelAfterCrosstalk;
                else if (passedDurationTest && bestSingingTimeStamp > MinDuration && bestSingingTimeStamp < durationToEvaluate)
                    failureReason = ExEventRejectReason.duration;
                else
                    failureReason = ExEventRejectReason.tonality;

                evaluatedEvent.rejectReasonCode = (byte)failureReason;
                evaluatedEvent.exEventRejectReason = failureReason;
                // Also advances or decays the waiting progress in waitForNote mode, so it must run
                // on each non-passing evaluation.
                evaluatedEvent.singingTime =
                        DetermineResultSingingTime(
                        evaluatedEvent, passedDurationTest, bestSingingTimeStamp, evaluationMode, evaluatorInstance);
            }
            // Runs for both outcomes, after the result fields are written.
            evaluatedEvent.SetEvaluationInProgress(false);
        }

        /// <summary>
        /// Returns correct value for rising singing time. Also keeps track of waiting time.
        /// </summary>
        /// <param name="evaluatedEvent"></param>
        /// <param name="passedDurationTest"></param>
        /// <param name="bestSingingTimeStamp"></param>
        /// <param name="evaluationMode"></param>
        /// <param name="evaluatorInstance"></param>
        /// <returns></returns>
        TimeSpan DetermineResultSingingTime(
            EvaluatorEvent evaluatedEvent,
            bool passedDurationTest, 
            TimeSpan bestSingingTimeStamp,
            EvaluationMode evaluationMode, 
            WelEvaluator evaluatorInstance
            )
        {
            // In waitForNote mode the returned time is the stored waiting progress, which grows
            // with confident singing and shrinks during hesitation.
            if (evaluationMode == EvaluationMode.waitForNote)
            {
                // Progress only moves forward to a timestamp not earlier than the current
                // progress.
                bool timeHasAdvanced = bestSingingTimeStamp >= _timeProgressedInWaitingMode;

                // Uses the newest median-smoothed activity, so short dips already filtered out do
                // not stall progress.
                var latestPitchCurveActivity = _foundFeatures.latestPitchCurvePointsActivity.Last();
                // Lets progress complete when it is already past 10 ms and within 0.15 s of the
                // event's duration, regardless of activity.
                bool shorterThanMinDurationAndEventEndsRightNow = _timeProgressedInWaitingMode > MinDuration && 
                    _timeProgressedInWaitingMode + _timeLimitationForPitchCurveSmoothingApproximation >= evaluatedEvent.Duration;

                // Update progress of waiting time when detected activity is high enough or due to proximity of event end.
                if (timeHasAdvanced && latestPitchCurveActivity > VoiceEvaluator.ActivityAcceptanceThreshold ||
                    shorterThanMinDurationAndEventEndsRightNow)
                {
                    // The && binds tighter than ||, so either rule alone advances progress.
                    _timeProgressedInWaitingMode = bestSingingTimeStamp;
                } else
                {
                    // Consider that singer hesitates if activity is not high enough.
                    _timeProgressedInWaitingMode = TimeExtensions.Max(
                        TimeSpan.Zero, 
                        _timeProgressedInWaitingMode - TimeExtensions.ScaleBy(TimeHasPassedSinceSmoothing(evaluatorInstance), WaitingTimeDecay));
                }
                    
                // Example of decay: progress 0.5 s with 50 ms since the last evaluation becomes
                // 0.5 - 0.2 × 0.05 = 0.49 s, never below zero.
                return _timeProgressedInWaitingMode;
            }
            else return passedDurationTest && bestSingingTimeStamp > MinDuration
                ? bestSingingTimeStamp
                : TimeSpan.Zero;
        }

        /// <summary>
        /// Passes once the start portion of the note, min(0.2 s, 30% of duration), plus tolerance
        /// has elapsed since onset.
        /// </summary>
        bool VerifyEvenAvailabilityConditionAndSetUpOnsetTimeAndPitch(
            EvaluatorEvent evaluatedEvent, 
            EvaluationMode evaluationMode,
            WelEvaluator evaluatorInstance)
        {
            return PassesCreditTest(
                evaluatedEvent,
                TimeAsRequiredForEvent(evaluatedEvent.Duration),
                evaluationMode,
                evaluatorInstance);
        }

        /// <summary>
        /// Requires the full evaluation window, the duration capped by voiceNoteEvalWindowCap, plus
        /// tolerance to have elapsed.
        /// </summary>
        bool PassesSingingStartTest(
            EvaluatorEvent evaluatedEvent, 
            EvaluationMode evaluationMode, 
            WelEvaluator evaluatorInstance)
        {
            TimeSpan timeAsRequired = TimeExtensions.Min(evaluatedEvent.Duration, ScoreState.voiceNoteEvalWindowCap);
            return PassesCreditTest(evaluatedEvent, timeAsRequired, evaluationMode, evaluatorInstance);
        }

        /// <summary>
        /// Shared gate: always passes in waitForNote mode; otherwise compares the newest frame's
        /// timestamp with the event onset.
        /// </summary>
        bool PassesCreditTest(
            EvaluatorEvent evaluatedEvent, 
            TimeSpan timeAsRequired,
            EvaluationMode evaluationMode,
            WelEvaluator evaluatorInstance)
        {
            if (evaluationMode == EvaluationMode.waitForNote) return true;

            int newestAnalysisFrame = evaluatorInstance.analysisFrameInteger;
            TimeSpan timeFromOption =
                evaluatorInstance.evaluationFrames[newestAnalysisFrame].timeStamp - evaluatedEvent.OnsetTime;
            // Strictly greater, so a frame exactly at the boundary still waits for the next one.
            return timeFromOption > timeAsRequired + evaluatorInstance.evalTimeTolerance;
        }

        /// <summary>
        /// Example: a 0.5 s note needs min(0.2, 0.15) = 0.15 s; notes longer than about 0.67 s are
        /// capped at 0.2 s.
        /// </summary>
        TimeSpan TimeAsRequiredForEvent(TimeSpan noteDuration)    {
            TimeSpan timeAsRequired = TimeExtensions.Min(_timeForStartingSinging, TimeExtensions.ScaleBy(noteDuration, StartPortionOfNote));
            return timeAsRequired;
        }

        /// <summary>
        /// Returns true when the sung pitch lies outside the intonation test funnel at the current time.
        /// </summary>
        bool FailsIntonationTests(
            EvaluatorEvent evaluatedEvent,
            int targetMidi,
            float extremumSungMidiModified,
            EvaluationMode evaluationMode,
            WelEvaluator evaluatorInstance)
        {
            // Waiting mode never fails early, since the singer may still be finding the note.
            if (evaluationMode == EvaluationMode.waitForNote)
            {
                return false;
            }

            int newestAnalysisFrame = evaluatorInstance.analysisFrameInteger;
            // Elapsed time is measured from onset plus tolerance, so the funnel's wide start
            // covers the tolerance period.
            TimeSpan timeFromOption = evaluatorInstance.evaluationFrames[newestAnalysisFrame].timeStamp - (
                evaluatedEvent.OnsetTime + evaluatorInstance.evalTimeTolerance); 

            float left, right;
            // The funnel opens at ±5 semitones and narrows to the note's duration tolerance by its
            // end.
            CalculateRelativeMarginInPitchProgression(out left, out right, timeFromOption, evaluatedEvent.Duration);

            float deviationFromTarget = extremumSungMidiModified - targetMidi;
            bool tonalityFailed = deviationFromTarget < left || deviationFromTarget > right;
            return tonalityFailed;
        }

        /// <summary>
        /// Returns the sung MIDI value closest to the target over several candidate windows, with
        /// the activity and clarity features of the chosen one. In performingExercise mode the
        /// window onset is shifted from minus to plus the evaluation tolerance in 50 ms steps; in
        /// waitForNote mode one window is evaluated, whose length EstimateSungMidi searches
        /// instead.
        /// </summary>
        float FindMinimumDistanceFromTargetNote(
            out float extremumActivity,
            out float extremumAchievedGoodChoir,
            out TimeSpan bestSingingTimeStamp,
            TimeSpan onsetTime,
            TimeSpan durationToEvaluate,
            int targetMidi,
            EvaluationMode evaluationMode,
            WelEvaluator evaluatorInstance)
        {
            bool iterateOnsetTime = evaluationMode == EvaluationMode.performingExercise;
            bool iterateDuration = evaluationMode == EvaluationMode.waitForNote;
            if (iterateOnsetTime && iterateDuration)
            {
                Debug.LogError("Enabling both iterateOnsetTime && iterateDuration is not allowed");
            }

            // bestSingingTimeStamp holds the value from the last window evaluated, not necessarily
            // from the chosen one.
            float bestSungMidi = 0f;
            extremumActivity = 0f;
            extremumAchievedGoodChoir = 0f;
            float smallestDistance = float.MaxValue;
            // Example: with a tolerance of 0.1 s the shifts are -0.1, -0.05, 0, 0.05 and 0.1 s,
            // giving five windows.
            TimeSpan onsetShift = iterateOnsetTime ? TimeSpan.Zero - evaluatorInstance.evalTimeTolerance : TimeSpan.Zero;
            while (true)
            {
                float activity, achievedGoodChoir;
                float sungMidi = EstimateSungMidi(out activity, out achievedGoodChoir, out bestSingingTimeStamp,
                    onsetTime + onsetShift, durationToEvaluate, targetMidi, evaluationMode, evaluatorInstance, iterateDuration, false);
                // Threshold is looked up from the sung pitch without the display transposition,
                // matching the check in EvaluateNoteWithMic.
                float activityThreshold = WelEvaluator.SalienceRatioThresholdForMidi(
                    (sbyte)(Mathf.RoundToInt(sungMidi) - PitchCurveTranspositionSemitones));
                if (IgnoreOctave)
                {
                    sungMidi = TransposeToTargetNoteOctave(sungMidi, targetMidi);
                }

                if (Mathf.Abs(sungMidi - targetMidi) < smallestDistance)
                {
                    // The first window is always taken so that a value exists; later windows
                    // replace it only if closer and both active and clear.
                    if (activity > activityThreshold && achievedGoodChoir > RelativeSalienceThreshold || smallestDistance == float.MaxValue)
                    {
                        bestSungMidi = sungMidi;
                        extremumActivity = activity;
                        extremumAchievedGoodChoir = achievedGoodChoir;
                        smallestDistance = Mathf.Abs(sungMidi - targetMidi);
                    }
                }

                // The loop runs once unless onset iteration is on, and stops after the shift
                // passes the tolerance.
                onsetShift += TimeSpan.FromSeconds(0.05);
                if (!iterateOnsetTime || onsetShift > evaluatorInstance.evalTimeTolerance)
                {
                    break;
                }
            }
            return bestSungMidi;
        }

        /// <summary>
        /// Converts frames elapsed since the previous EvaluateNote into time, wrapping around the
        /// ring of evaluation frames.
        /// </summary>
        TimeSpan TimeHasPassedSinceSmoothing(WelEvaluator evaluatorInstance)
        {
            int? latestFrame = _latestAnalysisFrameInteger;
            if (!latestFrame.HasValue)
            {
                // Before any evaluation has completed there is no reference frame, so the minimum
                // duration stands in for the elapsed time.
                return MinDuration;
            }
            var len = evaluatorInstance.evaluationFrames.Length;
            // Example: ring length 100, current frame 3, previous frame 98 gives (3 + 100 - 98) %
            // 100 = 5 frames.
            int framesPassedSinceNewPitch = (evaluatorInstance.analysisFrameInteger + len - _latestAnalysisFrameInteger.Value) % len;
            float analysisFrameHopTimeInSeconds = evaluatorInstance.hopSize / evaluatorInstance.sampleRate; 
            TimeSpan timeSinceLastPitchEstimate = TimeSpan.FromSeconds(framesPassedSinceNewPitch * analysisFrameHopTimeInSeconds);
            return timeSinceLastPitchEstimate;
        }

        /// <summary>
        /// Estimates the sung midi value as a salience weighted average of the pitch curve
        /// over the part of the note that stays within the intonation tolerance of the target.
        /// </summary>
        float EstimateSungMidi(
            out float activity,
            out float achievedGoodChoir,
            out TimeSpan evaluatedDuration,
            TimeSpan onsetTime,
            TimeSpan duration,
            int targetMidi,
            EvaluationMode evaluationMode,
            WelEvaluator evaluatorInstance,
            bool iterateDuration = false,
            bool skipActivityFeatures = false)
        {
            // evaluationFrames is a ring; the slot after the newest is the oldest, and the
            // backward and forward scans below stop there.
            SalienceFrame[] evaluationFrames = evaluatorInstance.evaluationFrames;
            int newestFrame = evaluatorInstance.analysisFrameInteger;
            int oldestFrame = (newestFrame + 1) % evaluationFrames.Length;
            // Pitch-curve salience index of the target; callers make sure targetMidi is inside the
            // voice range before this lookup.
            int targetPitchIndex = evaluatorInstance.vFrequencyMases[targetMidi - evaluatorInstance.vMinMidi];

            // In waitForNote mode the window length is the waiting progress plus the time since
            // the last evaluation, ending at the newest frame.
            evaluatedDuration = evaluationMode == EvaluationMode.waitForNote
                ? _timeProgressedInWaitingMode + TimeHasPassedSinceSmoothing(evaluatorInstance)
                : duration;

            // Shrinks the window by 40 ms steps until the pitch averaged over the latest window
            // fits the duration tolerance, stopping at MinDuration. The inner call disables both
            // this search and the activity features.
            while (iterateDuration)
            {
                if (evaluationMode != EvaluationMode.waitForNote)
                {
                    Debug.LogError("Using iterateDuration is meaningful only in waitForNote mode.");
                }

                // Each candidate window ends at the newest frame and reaches back by the current
                // duration.
                onsetTime = evaluationFrames[newestFrame].timeStamp - evaluatedDuration;
                float unusedFeature;
                TimeSpan unusedDuration;
                float sungMidi = EstimateSungMidi(out unusedFeature, out unusedFeature, out unusedDuration,
                    onsetTime, evaluatedDuration, targetMidi, evaluationMode, evaluatorInstance, false, true);
                if (PassesDurationVerificationTest(sungMidi, targetMidi, evaluatedDuration))
                {
                    break;
                }

                // Example: starting at 0.30 s, windows of 0.30, 0.26, 0.22 s and so on are tried
                // until one passes or 0.01 s is reached.
                evaluatedDuration = evaluatedDuration - TimeSpan.FromSeconds(0.04);
                if (evaluatedDuration < MinDuration)
                {
                    evaluatedDuration = MinDuration;
                    break;
                }
            }

            // Re-anchors the window to end at the newest frame with the final duration.
            if (evaluationMode == EvaluationMode.waitForNote)
            {
                onsetTime = evaluationFrames[newestFrame].timeStamp - evaluatedDuration;
            }

            // Averaging starts after the start portion of the window and initially runs to 70% of
            // it; both ends are then widened while the pitch stays near the target.
            TimeSpan startTime = onsetTime + TimeAsRequiredForEvent(evaluatedDuration);
            TimeSpan endTime = onsetTime + TimeExtensions.ScaleBy(evaluatedDuration, EndPortionOfNote);

            float minStart, maxStart;
            // Tolerance is taken for the evaluated duration; for 1 s or more it is -0.75 to +0.6
            // semitones.
            CalculateRelativeMarginBeforeNote(out minStart, out maxStart, evaluatedDuration);
            // Converts the margins from semitones to pitch index units by the factor 7 the file
            // also applies to PitchCurveTranspositionSemitones, so the 1 s margins become -5.25 to
            // +4.2 indices.
            minStart *= 7f;
            maxStart *= 7f;

            // Extends the start backwards frame by frame while the earlier frame is not the
            // oldest, not before onset, and its pitch is inside the margin.
            int selectedPitch = PitchCurvePreparation.FindClosestTime(newestFrame, oldestFrame, startTime, evaluationFrames);
            while (true)
            {
                int prevSelectedPitch = (selectedPitch - 1 + evaluationFrames.Length) % evaluationFrames.Length;
                float prevPitchFrame = WrappedDifference(evaluationFrames[prevSelectedPitch].pitchCurveSalienceIndex, targetPitchIndex, 84f);
                if (prevSelectedPitch == oldestFrame ||
                    evaluationFrames[prevSelectedPitch].timeStamp < onsetTime ||
                    prevPitchFrame < minStart ||
                    prevPitchFrame > maxStart)
                {
                    break;
                }
                selectedPitch = prevSelectedPitch;
            }

            // Stepping back one frame keeps the end inside the window unless it coincides with the
            // start frame.
            int lastSelectedPitch = PitchCurvePreparation.FindClosestTime(newestFrame, oldestFrame, endTime, evaluationFrames);
            if (lastSelectedPitch != selectedPitch)
            {
                lastSelectedPitch = (lastSelectedPitch - 1 + evaluationFrames.Length) % evaluationFrames.Length;
            }

            // Extends the end forwards while the next frame is not the oldest, not past the window
            // end and still inside the margin.
            while (true)
            {
                int nextSelectedPitch = (lastSelectedPitch + 1) % evaluationFrames.Length;
                float nextPitchFrame = WrappedDifference(evaluationFrames[nextSelectedPitch].pitchCurveSalienceIndex, targetPitchIndex, 84f);
                if (nextSelectedPitch == oldestFrame ||
                    evaluationFrames[nextSelectedPitch].timeStamp > onsetTime + evaluatedDuration ||
                    nextPitchFrame < minStart ||
                    nextPitchFrame > maxStart)
                {
                    break;
                }
                lastSelectedPitch = nextSelectedPitch;
            }

            // Skipping the features keeps the inner duration search from computing activity and
            // clarity it never uses.
            bool computeFeatures = !skipActivityFeatures;
            return AverageMidiOfPitchCurveForIndices(out activity, out achievedGoodChoir, selectedPitch, lastSelectedPitch,
                evaluatorInstance, computeFeatures, computeFeatures) + PitchCurveTranspositionSemitones;
        }

        /// <summary>
        /// Signed distance from center folded into [-period/2, period/2). Example with period 84:
        /// value 10 and center 90 give (10 - 90 + 42) = -38, then (-38 % 84 + 84) % 84 = 46, minus
        /// 42 is 4.
        /// </summary>
        float WrappedDifference(float value, float center, float period = 12f)
        {
            float halfPeriod = period / 2f;
            // C# % keeps the sign of the dividend, so the period is added before a second modulo
            // to fold both sides. Example with period 12: -8 gives 4.
            return ((value - center + halfPeriod) % period + period) % period - halfPeriod;
        }

        /// <summary>
        /// Offset from target notes to the pitch-curve frame: exercise transposition moves targets,
        /// while pitch curve transposition is added only to displayed values.
        /// </summary>
        int RelativeTranspositionSemitones()
        {
            return ExerciseTranspositionSemitones - PitchCurveTranspositionSemitones;
        }

        /// <summary>
        /// Checks whether the sung pitch is within the intonation tolerance allowed for a note of the given duration.
        /// Compensated for octaves if so configured.
        /// </summary>
        bool PassesDurationVerificationTest(float sungMinimumDistanceToEventMidiLimit, int targetMidi, TimeSpan singSignalLengthInFrames)
        {
            // The tolerance is picked by the given duration, so longer singing is held to a
            // narrower band.
            float compensatedSungMinimumDistanceToEventMidiLimit = IgnoreOctave ?
                TransposeToTargetNoteOctave(sungMinimumDistanceToEventMidiLimit, targetMidi)
                : sungMinimumDistanceToEventMidiLimit;

            float intonationError = compensatedSungMinimumDistanceToEventMidiLimit - targetMidi;
            float left, right;
            CalculateRelativeMarginBeforeNote(out left, out right, singSignalLengthInFrames);
            return intonationError >= left && intonationError <= right;
        }

        /// <summary>
        /// Intonation tolerance in semitones as a function of note duration: wide for very short notes,
        /// narrowing as the note gets longer.
        /// </summary>
        void CalculateRelativeMarginBeforeNote(out float left, out float right, TimeSpan singSignalLengthInFrames)
        {
            // Funnel of allowed intonation by duration, in semitones: ±2 at zero, ±1.1 at 0.1 s,
            // ±0.75 at 0.3 s, -0.75 to +0.6 from 1 s on.
            if (_tolerancesForAllowedSongStart == null)
            {
                _tolerancesForAllowedSongStart = new List<FunnelPoint>();
                _tolerancesForAllowedSongStart.Add(new FunnelPoint(TimeSpan.FromSeconds(0.0), -2.0f, 2.0f));
                _tolerancesForAllowedSongStart.Add(new FunnelPoint(TimeSpan.FromSeconds(0.1), -1.1f, 1.1f));
                _tolerancesForAllowedSongStart.Add(new FunnelPoint(TimeSpan.FromSeconds(0.3), -0.75f, 0.75f));
                _tolerancesForAllowedSongStart.Add(new FunnelPoint(TimeSpan.FromSeconds(1.0), -0.75f, UpperToleranceForLongNotes));
            }

            // Example: 0.2 s lies halfway between 0.1 s and 0.3 s, giving ±0.925 semitones.
            FunnelPoint onTimeForTarget = InterpolateFunnel(singSignalLengthInFrames, _tolerancesForAllowedSongStart);

            left = onTimeForTarget.limitBelow;
            right = onTimeForTarget.limitAbove;
        }

        /// <summary>
        /// Intonation test funnel over the progress of a note: wide at the onset, narrowing
        /// down to the tolerance of the note duration by the end of the note.
        /// </summary>
        void CalculateRelativeMarginInPitchProgression(out float left, out float right, TimeSpan timeSinceOnset, TimeSpan durationOfEvent)
        {
            // List is cached but rebuilt every call, since its points depend on the event's
            // duration.
            if (_intonationTestFunnel == null)
            {
                _intonationTestFunnel = new List<FunnelPoint>();
            }

            float lowerTolerance, upperTolerance;
            CalculateRelativeMarginBeforeNote(out lowerTolerance, out upperTolerance, durationOfEvent);

            // Points: ±5 at onset, twice the duration tolerance after the start portion, 1.5 times
            // at min(0.4 s, 60% of duration), and the tolerance itself at the end.
            _intonationTestFunnel.Clear();
            TimeSpan startTime = TimeAsRequiredForEvent(durationOfEvent);
            // Example: a 0.5 s note gives points at 0, 0.15, 0.3 and 0.5 s.
            TimeSpan narrowingTime = TimeExtensions.Min(_timeForIntonationNarrowing, TimeExtensions.ScaleBy(durationOfEvent, 0.6f));
            _intonationTestFunnel.Add(new FunnelPoint(TimeSpan.FromSeconds(0.0), -5f, 5f));
            _intonationTestFunnel.Add(new FunnelPoint(startTime, 2f * lowerTolerance, 2f * upperTolerance));
            _intonationTestFunnel.Add(new FunnelPoint(narrowingTime, 1.5f * lowerTolerance, 1.5f * upperTolerance));
            _intonationTestFunnel.Add(new FunnelPoint(durationOfEvent, lowerTolerance, upperTolerance));
            // Merges points whose times coincide or run backwards, as with a zero duration, so
            // interpolation stays ordered.
            MergeOverlappingFunnelPoints(_intonationTestFunnel);

            FunnelPoint curve = InterpolateFunnel(timeSinceOnset, _intonationTestFunnel);
            left = curve.limitBelow;
            right = curve.limitAbove;
        }

        /// <summary>
        /// Salience weighted average midi value of the pitch curve between the given evaluation frames.
        /// Optionally also calculates the ratio of processed to raw salience and the salience relative to frame maximum.
        /// </summary>
        float AverageMidiOfPitchCurveForIndices(
            out float activity,
            out float achievedGoodChoir,
            int firstFrame,
            int lastFrame,
            WelEvaluator evaluatorInstance,
            bool computeActivity = true,
            bool computeAchievedGoodChoir = true)
        {
            // Walks the ring from firstFrame to lastFrame inclusive, wrapping at the end; equal
            // indices give a single frame.
            SalienceFrame[] evaluationFrames = evaluatorInstance.evaluationFrames;
            int frame = firstFrame;
            float weightedIndexSum = 0f;
            float salienceSum = 0f;
            float salienceSumForActivity = 0f;
            float rawSalienceSum = 0f;
            float relativeSalienceSum = 0f;
            while (true)
            {
                SalienceFrame evaluationFrame = evaluationFrames[frame];
                int pitchIndex = evaluationFrame.pitchCurveSalienceIndex;
                float salience = evaluationFrame.sals[pitchIndex];
                // Activity is summed processed salience over summed raw salience at the tracked
                // pitch.
                if (computeActivity)
                {
                    salienceSumForActivity += salience;
                    rawSalienceSum += evaluationFrame.rawSals[pitchIndex];
                }
                if (computeAchievedGoodChoir)
                {
                    // Salience-weighted mean of each frame's salience relative to its maximum;
                    // values near 1 mean the tracked pitch dominates its frame.
                    relativeSalienceSum += salience / Mathf.Max(evaluationFrame.maxSal, MathConstants.sqrtEpsilon) * salience;
                }
                weightedIndexSum += pitchIndex * salience;
                salienceSum += salience;
                if (frame == lastFrame)
                {
                    break;
                }
                frame = (frame + 1) % evaluationFrames.Length;
            }

            // Skipped features are returned as zero.
            activity = computeActivity ? salienceSumForActivity / Mathf.Max(rawSalienceSum, MathConstants.sqrtEpsilon) : 0f;
            achievedGoodChoir = computeAchievedGoodChoir ? relativeSalienceSum / Mathf.Max(salienceSum, MathConstants.sqrtEpsilon) : 0f;

            // Averaging pitch indices rather than frequencies keeps the weights in the index
            // domain; if all saliences are zero the index falls to 0.
            float averageIndex = weightedIndexSum / Mathf.Max(salienceSum, MathConstants.sqrtEpsilon);
            int lowerIndex = Mathf.FloorToInt(averageIndex);
            float fraction = averageIndex - lowerIndex;
            float[] frequencies = evaluatorInstance.TimeFrequencyScale;
            // Interpolates linearly between neighbouring scale entries. Example: average index
            // 40.25 gives 0.75 × f[40] + 0.25 × f[41].
            float frequency = lowerIndex == frequencies.Length - 1
                ? frequencies[lowerIndex]
                : (1f - fraction) * frequencies[lowerIndex] + fraction * frequencies[lowerIndex + 1];
            return FrequencyScale.HzToMidiNote(frequency);
        }

        /// <summary>
        /// Per-frame update that must run before notes are scored, since it writes the pitch
        /// indices that EstimateSungMidi and AverageMidiOfPitchCurveForIndices read.
        /// </summary>
        internal void CallUpdateEvaluatorFor(int evaluationFrame, EvaluationMode evaluationMode, WelEvaluator evaluatorInstance)
        {
            TimeSpan timeStamp = evaluatorInstance.evaluationFrames[evaluationFrame].timeStamp;
            int minStart, maxStart;
            int? latestEventIndex = FindFrameOfEvent(out minStart, out maxStart, timeStamp, evaluatorInstance);
            // Restricts the tracker to the salience index range spanned by the pitch funnels of
            // the active events.
            _pitchTracker.SetFunnelPriorParameters(minStart, maxStart, IgnoreOctave ? 1f : FunnelPriorWeight);
            _pitchTracker.ProcessNewFrame(evaluatorInstance.evaluationFrames[evaluationFrame].sals);
            // Fills the ten-slot buffer with the tracker's backtracked pitch indices, which may
            // revise earlier frames.
            _pitchTracker.GetBacktrackedPitchCurveInLatestFrames(_latestAnalysisFramesVoiced);
            // Passes the last active event index so that intonation errors can be related to
            // nearby events.
            UpdateLatestPitchCurvePoints(latestEventIndex, evaluationFrame, evaluatorInstance);
            // The same state object is queued on every frame.
            evaluatorInstance.feedbackGuiManager.QueueEvent(_foundFeatures);
        }

        /// <summary>
        /// Recomputes the ten newest pitch curve points from the backtracked indices: MIDI value,
        /// activity, salience and intonation error, plus the stored pitch index of each frame. It
        /// then median-smooths activity and may store development data for the frame five steps
        /// back.
        /// </summary>
        void UpdateLatestPitchCurvePoints(int? latestEventIndex, int evaluationFrame, WelEvaluator evaluatorInstance)
        {
            SalienceFrame[] evaluationFrames = evaluatorInstance.evaluationFrames;
            int? eventIndex = FindEventAtTime(latestEventIndex, evaluationFrames[evaluationFrame].timeStamp, evaluatorInstance);
            // Null when no event covers the frame, for example between notes.
            _foundFeatures.targetMidi = !eventIndex.HasValue
                ? (float?)null
                : (float)evaluatorInstance.eventsOfScore[eventIndex.Value].getSingleNoteMIDIValue(evaluatorInstance.vclefActual) + (float)ExerciseTranspositionSemitones;

            // Shifts the activity history by one slot, dropping the oldest, before the newest ten
            // slots are overwritten.
            Array.Copy(_latestPitchCurvePointsActivity, 1, _latestPitchCurvePointsActivity, 0, _latestPitchCurvePointsActivity.Length - 1);
            for (int i = 0; i < _latestAnalysisFramesVoiced.Length; i++)
            {
                // Maps buffer slot i to a ring frame so that slot 9 is evaluationFrame and slot 0
                // is nine frames earlier.
                int pitchFrame = (evaluationFrame - _latestAnalysisFramesVoiced.Length + 1 + i + evaluationFrames.Length) % evaluationFrames.Length;
                int pitchIndex = _latestAnalysisFramesVoiced[i];
                float pitchFrequencyEstimate = MathAPI.ParabolicInterpolation(pitchIndex, evaluationFrames[pitchFrame].sals, evaluatorInstance.TimeFrequencyScale);
                float pitchMidiEstimate = FrequencyScale.HzToMidiNote(pitchFrequencyEstimate) + PitchCurveTranspositionSemitones;
                _foundFeatures.latestPitchCurvePointsMidi[i] = pitchMidiEstimate;

                // The ten recomputed values go to the last ten of the fifteen history slots, that
                // is slots 5 to 14.
                int activityIndex = _latestPitchCurvePointsActivity.Length - _latestAnalysisFramesVoiced.Length + i;
                _latestPitchCurvePointsActivity[activityIndex] = MeasureSignalActivity(pitchIndex, pitchFrame, evaluatorInstance);
                _foundFeatures.latestPitchCurvePointsSalience[i] = evaluationFrames[pitchFrame].sals[pitchIndex];

                int lowEnd, highEnd;
                _foundFeatures.latestPitchCurvePointsIntonationError[i] = CalculateIntonationError(
                    out lowEnd, out highEnd, pitchIndex, pitchFrame, latestEventIndex, evaluationFrame, evaluatorInstance);
                // Stores the backtracked pitch index in the frame; note evaluation reads it later.
                evaluationFrames[pitchFrame].pitchCurveSalienceIndex = pitchIndex;
            }

            // Median smoothing reads the whole fifteen-slot history, so the oldest five slots give
            // context for the earliest output points.
            ApplySmoothingToHistoryOfPitchCurvePoints(_latestPitchCurvePointsActivity, _foundFeatures.latestPitchCurvePointsActivity);

            if (evaluatorInstance.storeDevData)
            {
                // Development data is recorded five frames behind the newest; pointIndex 10 - 1 -
                // 5 = 4 refers to that same frame.
                int devDataFrame = (evaluationFrame - numberOfFramesForActivityEstimation + evaluationFrames.Length) % evaluationFrames.Length;
                SalienceFrame frame = evaluationFrames[devDataFrame];
                int pointIndex = _latestAnalysisFramesVoiced.Length - 1 - numberOfFramesForActivityEstimation;
                frame.devData = frame.devData ?? new EvaluationFrameDevData();
                frame.devData.pitchCurvePoint = new PitchCurvePoint(
                    _foundFeatures.latestPitchCurvePointsMidi[pointIndex] - PitchCurveTranspositionSemitones,
                    _foundFeatures.latestPitchCurvePointsIntonationError[pointIndex],
                    _foundFeatures.latestPitchCurvePointsActivity[pointIndex]);
            }
        }

        /// <summary>
        /// Median filtering of the activity history, so that short breaks in singing
        /// don't show in the visualization.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        void ApplySmoothingToHistoryOfPitchCurvePoints(float[] x, float[] y)
        {
            // Each output needs a window radius of five frames, so the input must be longer than
            // the output by that much.
            if (x.Length < y.Length + numberOfFramesForActivityEstimation)
            {
                Debug.LogError("Input array sizes are not compatible.");
            }

            for (int i = 0; i < y.Length; i++)
            {
                // Input position aligned with output i; the outputs line up with the newest
                // inputs.
                int doubledFrameWhereConsensusIsFound = x.Length - y.Length + i;

                // Radius shrinks near the newest input. Example with 15 inputs and 10 outputs:
                // output 0 centres on input 5 with radius 5, output 9 on input 14 with radius 0.
                int radiusToRightOfCurrentPitch = Math.Min(numberOfFramesForActivityEstimation, x.Length - 1 - doubledFrameWhereConsensusIsFound);

                // Clears the weights so that only inputs inside the current window vote.
                VectorAPI.FillWithValue(_votesFromLatestPitchCurvePoints, 1, 0.0f);

                for (int n = doubledFrameWhereConsensusIsFound - radiusToRightOfCurrentPitch; n <= doubledFrameWhereConsensusIsFound + radiusToRightOfCurrentPitch; n++)
                {
                    _votesFromLatestPitchCurvePoints[n] = 1.0f;
                }

                // Weighted median at 0.5 of the inputs in the window, so a short dip or spike
                // inside it does not change the result.
                y[i] = VectorAPI.WeightedMedian(x, _votesFromLatestPitchCurvePoints, 0.5f, _latestPitchCurvePointsVotes);
            }
        }
        
        /// <summary>
        /// Zeroes the activity history so that a new run starts without activity from the previous
        /// one.
        /// </summary>
        public void InitializationsWhenRestartingSong()
        {
            VectorAPI.FillWithValue(_latestPitchCurvePointsActivity, 1, .0f);
        }

        /// <summary>
        /// Signed intonation error in units of the allowed deviation: 0 on target and 1 at the edge
        /// of the pitch funnel. Early in a note it uses the current pitch index; later it blends
        /// towards the error of the average sung pitch.
        /// </summary>
        float CalculateIntonationError(
            out int lowEnd, 
            out int highEnd, 
            int pitchIndex, 
            int pitchFrame,
            int? latestEventIndex, 
            int evaluationFrame, 
            WelEvaluator evaluatorInstance
            )
        {
            var evaluationFrames = evaluatorInstance.evaluationFrames;

            int? maybeFrameOfEvent = FindEventAtTime(latestEventIndex, evaluationFrames[pitchFrame].timeStamp, evaluatorInstance);

            EvaluatorEvent evt = maybeFrameOfEvent.HasValue ? evaluatorInstance.eventsOfScore[maybeFrameOfEvent.Value] : null;
            int eventMidi = maybeFrameOfEvent.HasValue ? evt.getSingleNoteMIDIValue(evaluatorInstance.vclefActual) + ExerciseTranspositionSemitones : 0;
            // No event or a target outside the voice range gives zero error and the full index
            // range.
            if (!maybeFrameOfEvent.HasValue || !IsInVoiceRange(eventMidi, evaluatorInstance))
            {
                lowEnd = 0;
                highEnd = evaluationFrames[0].sals.Length - 1;
                return 0.0f;
            }
            int eventPitchIndex = evaluatorInstance.vFrequencyMases[eventMidi - evaluatorInstance.vMinMidi];
            // Target pitch index shifted by the pitch curve transposition at 7 indices per
            // semitone, so it compares with untransposed pitch indices.
            int transpositionLagCorrectedEventMidi = eventPitchIndex - PitchCurveTranspositionSemitones * 7;

            // Edges of the funnel for this frame, as salience indices, normalise the deviation
            // below.
            FindFrameOfEvent(out lowEnd, out highEnd, evaluationFrames[pitchFrame].timeStamp, evaluatorInstance);

            // Deviation above target is scaled by the distance to the upper edge, below by the
            // distance to the lower edge. Example: target 100, upper edge 121, pitch 107 gives 7 /
            // 21 ≈ 0.33. With IgnoreOctave the upper branch is used for every index.
            float accuracy = (pitchIndex >= transpositionLagCorrectedEventMidi || IgnoreOctave) ?
                (float)(pitchIndex - transpositionLagCorrectedEventMidi) / (float)(highEnd - transpositionLagCorrectedEventMidi) :
                (float)(transpositionLagCorrectedEventMidi - pitchIndex) / (float)(transpositionLagCorrectedEventMidi - lowEnd);

            // Until the start portion of the note has passed, the instantaneous error is used
            // alone.
            TimeSpan startOfEvent = evt.OnsetTime + TimeExtensions.Min(_timeForStartingSinging, TimeExtensions.ScaleBy(evt.Duration, StartPortionOfNote));
            TimeSpan stampTime = evaluationFrames[pitchFrame].timeStamp;
            if (stampTime <= startOfEvent)
            {
                return accuracy;
            }

            // Averaging runs from the end of the start portion to the current frame, capped at 70%
            // of the note.
            TimeSpan endTime = evt.OnsetTime + TimeExtensions.ScaleBy(evt.Duration, EndPortionOfNote);
            TimeSpan currentStampTime = TimeExtensions.Min(stampTime, endTime);
            // The slot after the current frame is the oldest in the ring, bounding the time
            // searches.
            int nextFrame = (evaluationFrame + 1) % evaluationFrames.Length;
            int exerciseStartStamp = PitchCurvePreparation.FindClosestTime(evaluationFrame, nextFrame, startOfEvent, evaluationFrames);
            int exerciseEndStamp = PitchCurvePreparation.FindClosestTime(evaluationFrame, nextFrame, currentStampTime, evaluationFrames);

            float unusedActivity, unusedAchievedGoodChoir;
            float averageSungMidi = AverageMidiOfPitchCurveForIndices(out unusedActivity, out unusedAchievedGoodChoir,
                exerciseStartStamp, exerciseEndStamp, evaluatorInstance, false, false) + PitchCurveTranspositionSemitones;
            if (IgnoreOctave)
            {
                averageSungMidi = TransposeToTargetNoteOctave(averageSungMidi, eventMidi);
            }

            float zeroForSlope;
            float tenForSlope;
            CalculateRelativeMarginBeforeNote(out zeroForSlope, out tenForSlope, evt.Duration);
            // Scaled by the duration tolerance: the upper margin above target and the negated
            // lower margin below. Example for a 1 s note: 0.3 semitones above target gives 0.3 /
            // 0.6 = 0.5.
            float accuracyBasedOnAverage = averageSungMidi >= eventMidi
                ? (averageSungMidi - eventMidi) / tenForSlope
                : (eventMidi - averageSungMidi) / -zeroForSlope;

            // Progress through the averaging span from 0 to 1. Example: onset 0, duration 1 s
            // gives span 0.2 to 0.7 s; at 0.45 s the ratio is 0.5 and both errors weigh equally.
            float ratio = (TimeExtensions.ToSeconds(currentStampTime) - TimeExtensions.ToSeconds(startOfEvent)) /
                Mathf.Max(TimeExtensions.ToSeconds(endTime) - TimeExtensions.ToSeconds(startOfEvent), MathConstants.sqrtEpsilon);
            float intonationError = (1.0f - ratio) * accuracy + ratio * accuracyBasedOnAverage;

            return intonationError;
        }

        // vFrequencyMases has an entry for vMinMidi through vMinMidi + vNumBanks - 1.
        static bool IsInVoiceRange(int midi, WelEvaluator evaluatorInstance)
        {
            return midi >= evaluatorInstance.vMinMidi && midi <= evaluatorInstance.vMinMidi + evaluatorInstance.vNumBanks - 1;
        }

        /// <summary>
        /// Searches backwards from latestEventIndex for the last event with onset at or before the
        /// time, and returns it only if the time lies within its onset and end, inclusive. Stops at
        /// index 0.
        /// </summary>
        int? FindEventAtTime(int? latestEventIndex, TimeSpan time, WelEvaluator evaluatorInstance)
        {
            if (!latestEventIndex.HasValue)
            {
                return null;
            }

            int startFromHere = latestEventIndex.Value;
            // Backward scan relies on events being ordered by onset.
            for (; startFromHere > 0 && evaluatorInstance.eventsOfScore[startFromHere].OnsetTime > time; startFromHere--)
            {
            }

            EvaluatorEvent archivedExercise = evaluatorInstance.eventsOfScore[startFromHere];
            if (archivedExercise.OnsetTime <= time &&
                archivedExercise.OnsetTime + archivedExercise.Duration >= time)
            {
                return startFromHere;
            }
            return null;
        }

        /// <summary>
        /// Computes the salience index range allowed by the pitch funnels of all active events at
        /// the timestamp and returns the index of the last active event visited, or null when none
        /// is active. With no active events the range stays at the full scale.
        /// </summary>
        int? FindFrameOfEvent(out int minStart, out int maxStart, TimeSpan evaluationFrameTimeStamp, WelEvaluator evaluatorInstance)
        {
            IList<EvaluatorEvent> eventsForFrame = evaluatorInstance.eventsOfScore;
            ScoreState scoreState = evaluatorInstance.scoreState;
            float[] rlevells = evaluatorInstance.TimeFrequencyScale;
            float minPitch = FrequencyScale.HzToMidiNote(rlevells[0]), maxPitch = FrequencyScale.HzToMidiNote(rlevells.Last());
            int? eventFrame = null;

            // Iteration state lives in scoreState, so it is reset before every scan.
            scoreState.ResetActiveEventIteration();

            while (true)
            {
                int notesIndex = scoreState.NextActiveEventIndex();
                if (notesIndex == -1) break;

                EvaluatorEvent evaluatedEvent = eventsForFrame[notesIndex];

                // Targets are moved into the pitch-curve frame with the relative transposition,
                // since pitch indices carry no display transposition.
                SByte targetMidi = (SByte)(evaluatedEvent.getSingleNoteMIDIValue(evaluatorInstance.vclefActual) + RelativeTranspositionSemitones());
                float left, right;
                CalculatePitchCurveFunnelForTime(out left, out right, evaluationFrameTimeStamp, evaluatedEvent.OnsetTime, evaluatedEvent.Duration);

                // The first active event also pulls in the event that covers the timestamp, so a
                // note still sounding keeps its funnel.
                if (!eventFrame.HasValue)
                {
                    minPitch = targetMidi + left;
                    maxPitch = targetMidi + right;

                    int? maybePreviousEventFrame = FindEventAtTime(notesIndex, evaluationFrameTimeStamp, evaluatorInstance);
                    if (maybePreviousEventFrame.HasValue && maybePreviousEventFrame.Value != notesIndex)
                    {
                        EvaluatorEvent previousEvaluatedEvent = eventsForFrame[maybePreviousEventFrame.Value];
                        CalculatePitchCurveFunnelForTime(out left, out right, evaluationFrameTimeStamp, previousEvaluatedEvent.OnsetTime,
                                                         previousEvaluatedEvent.Duration);
                        SByte previousTargetMidi = (SByte)(previousEvaluatedEvent.getSingleNoteMIDIValue(evaluatorInstance.vclefActual) + RelativeTranspositionSemitones());
                        minPitch = Mathf.Min(minPitch, previousTargetMidi + left);
                        maxPitch = Mathf.Max(maxPitch, previousTargetMidi + right);
                    }
                }
                else
                {
                    minPitch = Mathf.Min(minPitch, targetMidi + left);
                    maxPitch = Mathf.Max(maxPitch, targetMidi + right);
                }

                // Keeps the last index returned by the iterator.
                eventFrame = notesIndex;
            }

            // Lower bound: first scale entry at or above the lowest allowed frequency, assuming
            // the scale rises with index.
            float minFrequency = FrequencyScale.MidiNoteToHz(minPitch);
            minStart = 0;

            // Both scans are bounded so that the indices stay within the scale.
            while (rlevells[minStart] < minFrequency && minStart < rlevells.Length - 1)
            {
                minStart++;
            }

            float maxFrequency = FrequencyScale.MidiNoteToHz(maxPitch);
            maxStart = rlevells.Length - 1;
            while (rlevells[maxStart] > maxFrequency && maxStart > 0)
            {
                maxStart--;
            }

            return eventFrame;
        }

        /// <summary>
        /// Pitch funnel relative to the note's onset in semitones: -3.5/+2 at onset, narrowing to
        /// -1.5/+1 from 0.25 s through half the note, then widening to -6/+3 at 90% of it. The
        /// lowerLimit and upperLimit arguments are not read.
        /// </summary>
        public static void CalculatePitchCurveFunnelForNote(ref List<FunnelPoint> funnel, TimeSpan duration, float? lowerLimit = null, float? upperLimit = null)
        {
            if (funnel == null)
            {
                funnel = new List<FunnelPoint>();
            }
            funnel.Clear();
            funnel.Add(new FunnelPoint(TimeSpan.FromSeconds(0.0), -3.5f, 2f));
            funnel.Add(new FunnelPoint(TimeSpan.FromSeconds(0.15), -2f, 1f));
            funnel.Add(new FunnelPoint(TimeSpan.FromSeconds(0.25), -1.5f, 1f));
            funnel.Add(new FunnelPoint(TimeExtensions.ScaleBy(duration, 0.5), -1.5f, 1f));
            funnel.Add(new FunnelPoint(TimeExtensions.ScaleBy(duration, 0.9), -6f, 3f));
            MergeOverlappingFunnelPoints(funnel);
        }

        /// <summary>
        /// Checks points 3 against 2 and 2 against 1; when a later point is not after the earlier
        /// one, both become the result of MergeByChoosingMoreRelaxedLimits. Example: a 0.4 s note
        /// puts point 3 at 0.2 s, before point 2 at 0.25 s.
        /// </summary>
        static void MergeOverlappingFunnelPoints(List<FunnelPoint> funnel)
        {
            for (int point = 3; point >= 2; point--)
            {
                if (funnel[point].time <= funnel[point - 1].time)
                {
                    FunnelPoint merged = funnel[point].MergeByChoosingMoreRelaxedLimits(funnel[point - 1]);
                    funnel[point - 1] = merged;
                    funnel[point] = merged;
                }
            }
        }

        /// <summary>
        /// Limits the tails of two adjacent funnels towards a boundary: points 0 to 2 come from
        /// nextFunnel with boundary -limit, later points from currentFunnel with +limit. Each limit
        /// is clamped towards the boundary but kept at least as wide as point 2 of that funnel. The
        /// loop count comes from currentFunnel.
        /// </summary>
        public static void ModifyPitchCurveFunnelBetweenNotes(List<FunnelPoint> currentFunnel, List<FunnelPoint> nextFunnel, float limit)
        {
            for (int point = 0; point < currentFunnel.Count; point++)
            {
                List<FunnelPoint> funnel = point < 3 ? nextFunnel : currentFunnel;
                float boundary = point < 3 ? -limit : limit;
                // Example with limit 1: next funnel point 0 at -3.5/+2 becomes -1.5/+1; current
                // funnel point 4 at -6/+3 becomes -1.5/+1. Point 2 always stays unchanged.
                float limitBelow = Mathf.Min(funnel[2].limitBelow, Mathf.Max(boundary, funnel[point].limitBelow));
                float limitAbove = Mathf.Max(funnel[2].limitAbove, Mathf.Min(boundary, funnel[point].limitAbove));
                funnel[point] = new FunnelPoint(funnel[point].time, limitBelow, limitAbove);
            }
        }

        /// <summary>
        /// Rebuilds the cached funnel for this duration on each call, then reads it at the time
        /// since onset.
        /// </summary>
        void CalculatePitchCurveFunnelForTime(out float left, out float right, TimeSpan time, TimeSpan onsetTime, TimeSpan duration)
        {
            CalculatePitchCurveFunnelForNote(ref _pitchCurveFunnel, duration);
            FunnelPoint point = InterpolateFunnel(time - onsetTime, _pitchCurveFunnel);
            left = point.limitBelow;
            right = point.limitAbove;
        }

        /// <summary>
        /// Times before the first point or after the last get the end values; in between, limits
        /// are linear between the enclosing points. Requires a non-empty list ordered by time.
        /// </summary>
        static FunnelPoint InterpolateFunnel(TimeSpan time, List<FunnelPoint> funnel)
        {
            if (time <= funnel[0].time)
            {
                return funnel[0];
            }
            if (time >= funnel.Last().time)
            {
                return funnel.Last();
            }

            // Points with equal times are stepped over, and the epsilon below keeps the division
            // finite.
            int point = 0;
            while (time > funnel[point + 1].time)
            {
                point++;
            }
            int nextPoint = point + 1;

            // Example: 0.2 s between points at 0.1 s (±1.1) and 0.3 s (±0.75) gives ratio 0.5 and
            // ±0.925.
            float ratio = (TimeExtensions.ToSeconds(time) - TimeExtensions.ToSeconds(funnel[point].time)) /
                Mathf.Max(TimeExtensions.ToSeconds(funnel[nextPoint].time) - TimeExtensions.ToSeconds(funnel[point].time), MathConstants.sqrtEpsilon);
            return new FunnelPoint(time,
                (1f - ratio) * funnel[point].limitBelow + ratio * funnel[nextPoint].limitBelow,
                (1f - ratio) * funnel[point].limitAbove + ratio * funnel[nextPoint].limitAbove);
        }

        /// <summary>
        /// Computes a feature indicating singing activity at the given pitch of an evaluation frame.
        /// Combines salience level, dominance within the frame, peak sharpness, margin above noise floor
        /// and the smoothed ratio of processed to raw salience.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="frame"></param>
        /// <param name="vf"></param>
        /// <returns></returns>
        float MeasureSignalActivity(int index, int frame, WelEvaluator vf)
        {
            // Activity is a product of five ramps, each clamped to [0, 1], so any one at zero
            // makes the frame silent.
            float core = vf.evaluationFrames[frame].sals[index];
            float modified = vf.evaluationFrames[frame].rawSals[index];
            float noiseFloor = vf.noiseFloorEstimator.noiseFloorEstimate[index];

            // Smoothing state is shared across calls, so the result also depends on the order
            // frames are measured in.
            _smoothedSalience = (1f - _exponentialWeightingDecayMultiplier) * core + _exponentialWeightingDecayMultiplier * _smoothedSalience;
            _smoothedRawSalience = (1f - _exponentialWeightingDecayMultiplier) * modified + _exponentialWeightingDecayMultiplier * _smoothedRawSalience;

            // Ramp one: salience rising from 10% to 50% of the registered low threshold. Example:
            // salience at 30% of it gives (0.3 - 0.1) / 0.4 = 0.5.
            float v4 = 0.1f * vf.salienceLoThreshCurrentlyRegistered;
            float v5 = 0.5f * vf.salienceLoThreshCurrentlyRegistered;
            float f0 = Mathf.Clamp01((core - v4) / Mathf.Max(v5 - v4, MathConstants.sqrtEpsilon));

            SalienceFrame evaluationFrame = vf.evaluationFrames[frame];
            // Ramp two: salience between max(80% of the frame maximum, 1.33 × the frame mean) and
            // the frame maximum, so only a dominant pitch scores.
            float dominanceLow = Mathf.Max(0.8f * evaluationFrame.maxSal, 1.33f * evaluationFrame.meanSal);
            float dominanceHigh = Mathf.Max(evaluationFrame.maxSal, dominanceLow);
            float k12 = Mathf.Clamp01((core - dominanceLow) / Mathf.Max(dominanceHigh - dominanceLow, MathConstants.sqrtEpsilon));

            // Ramp three: peak-to-neighbourhood ratio from 1.67 to 2.5.
            float peakRatio = PeakToNeighbourhoodRatio(index, vf.evaluationFrames[frame].sals);
            float peakWeight = Mathf.Clamp01((peakRatio - 1.67f) / (2.5f - 1.67f));

            // Ramp four: salience from 1.3 to 2 times the noise floor at this index.
            float v11 = 1.3f * noiseFloor;
            float v12 = 2.0f * noiseFloor;
            float v13 = Mathf.Clamp01((core - v11) / Mathf.Max(v12 - v11, MathConstants.sqrtEpsilon));

            // Ramp five: smoothed salience between 1.4 and 1.6 times the pitch-dependent ratio
            // threshold times smoothed raw salience.
            sbyte pitchMidi = (sbyte)Mathf.RoundToInt(FrequencyScale.HzToMidiNote(vf.TimeFrequencyScale[index]));
            float salienceRatioThreshold = WelEvaluator.SalienceRatioThresholdForMidi(pitchMidi);
            float k9 = 1.4f * salienceRatioThreshold * _smoothedRawSalience,
                 k10 = 1.6f * salienceRatioThreshold * _smoothedRawSalience;
            float salienceRatioWeight = Mathf.Clamp01((_smoothedSalience - k9) / Mathf.Max(k10 - k9, MathConstants.sqrtEpsilon));

            float h9 = f0 * k12 * peakWeight * v13 * salienceRatioWeight;

            // Frames behind the newest; development features are stored only for the frame five
            // steps back, matching UpdateLatestPitchCurvePoints.
            int actualFrame = (vf.analysisFrameInteger - frame + vf.evaluationFrames.Length) % vf.evaluationFrames.Length;
            if (vf.storeDevData && actualFrame == numberOfFramesForActivityEstimation)
            {
                SalienceFrame devDataFrame = vf.evaluationFrames[frame];
                devDataFrame.devData = devDataFrame.devData ?? new EvaluationFrameDevData();
                devDataFrame.devData.voiceActivityFeatures = new VoiceActivityFeatures(index, core, modified, noiseFloor,
                    vf.salienceLoThreshCurrentlyRegistered, devDataFrame.maxSal, devDataFrame.meanSal, peakRatio, salienceRatioThreshold);
            }

            return h9;
        }

        /// <summary>
        /// Ratio of salience at index to the mean salience of two bands around it, skipping the
        /// near neighbours. Example: index 50 averages indices 22 to 36 and 64 to 78, thirty
        /// values.
        /// </summary>
        float PeakToNeighbourhoodRatio(int index, float[] sals)
        {
            const int outerRadius = 28;
            const int innerRadius = 14;

            int neighbourCount = 0;
            float neighbourSum = 0.0f;

            // The lower band always spans fifteen indices from lowIter, which is clamped at 0 near
            // the bottom of the scale.
            int lowIter = Math.Max(index - outerRadius, 0);
            int highIter = lowIter + outerRadius - innerRadius;
            for (int i = lowIter; i <= highIter; i++)
            {
                neighbourSum += sals[i];
                neighbourCount++;
            }

            // The upper band is clipped at the end of the array and is empty when index + 14 is
            // beyond it.
            highIter = Math.Min(index + outerRadius, sals.Length - 1);
            for (int i = index + innerRadius; i <= highIter; i++)
            {
                neighbourSum += sals[i];
                neighbourCount++;
            }

            var ratio = sals[index] / Mathf.Max(neighbourSum / neighbourCount, MathConstants.sqrtEpsilon);
            return ratio;
        }

        /// <summary>
        /// Shifts by whole octaves to the octave nearest the target. Example: 74.3 with target 60
        /// gives round(14.3 / 12) = 1, so 62.3.
        /// </summary>
        public static float TransposeToTargetNoteOctave(float midi, float targetMidi)
        {
            return midi - UnityEngine.Mathf.Round((midi - targetMidi) / 12.0f) * 12.0f;
        }
    }
}
