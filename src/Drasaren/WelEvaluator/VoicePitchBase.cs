/*
 * Shared base for voice-pitch components. Initialize stores the evaluator, creates the exercise
 * runner and a range calibrator, and derives the mid-range pitch and the scale from
 * LowestMidiValue and HighestMidiValue. Each valid voice update feeds the rounded pitch to the
 * calibrator, can refit the range to the calibrator's bounds, and passes a position relative to
 * the range's middle to the UpdateUI hook. Initialize must run before updates, since the
 * calibrator is created there.
 */
using System;

using UnityEngine;

using static MidiUtilities;
using Drasaren.WelEvaluator;

using Evaluation;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Common functionality for <see cref="VoicePitchRangeMinigame"/>, <see cref="VoicePitchMonitor"/> 
    /// and <see cref="VoicePitchExerciseMinigame"/>.
    /// </summary>
    public class VoicePitchBase : MonoBehaviour, VoiceExerciseRunner.IClient, InteractiveVideoMenuPage.IEventHandler
    {
        #region Private and protected data/variables

        // EXPERIMENTAL
        // Delay time set to non-null value will enable delayed pitch evaluation.
        protected readonly float? PitchPointSelectionDelaySeconds = null;

        /// <summary>
        /// Activity must exceed this for a pitch to refit the range or move the UI position.
        /// </summary>
        protected const float ActivityThreshold = .7f;

        protected VoiceExerciseRunner exerciseRunner;
        /// <summary>
        /// Middle of the MIDI range and visual units per semitone; both are recomputed whenever the
        /// range changes.
        /// </summary>
        protected float midRangePitchPoint;
        protected float rangeProportion;
        protected float visualRange;
        protected VoiceRangeCalibrator calibrator;
        private WelEvaluator wel;

		#endregion

		#region Unity events hander

		protected virtual void OnDestroy()
        {
            Disposable.SafeDispose(ref exerciseRunner);
        }

        #endregion

        #region Public methods

        public virtual void Initialize(WelEvaluator evaluator)
        {
            wel = evaluator;

            CreateExerciseRunner();
    
            calibrator = new VoiceRangeCalibrator();

            // Equal bounds, such as both left at 0, widen to the full MIDI range so the span below
            // is nonzero.
            if (LowestMidiValue == HighestMidiValue)
            {
                LowestMidiValue = 0;
                HighestMidiValue = MidiUtilities.MaximumMidiNoteNumber;
            }

            // Integer division happens before the float assignment: 48 and 61 give 54, not 54.5.
            midRangePitchPoint = (LowestMidiValue + HighestMidiValue) / 2;
            if (HighestMidiValue != LowestMidiValue)
            {
                rangeProportion = visualRange / (HighestMidiValue - LowestMidiValue);
            }
            VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);
        }

        private void CreateExerciseRunner()
        {
            try
            {
                Disposable.SafeAssign(ref exerciseRunner, () => new VoiceExerciseRunner(wel, this));
            }
            catch (ArgumentException ex)
            {
                Debug.LogWarning(ex.ToString());
            }
        }

        #endregion

        #region Protected methods and properties

        public int LowestMidiValue { get; set; }

        public int HighestMidiValue { get; set; }

        public bool AdjustToRange { get; set; }

        public bool AutoAdjust { get; set; }

        // EXPERIMENTAL

        public int CalibratorMinMidiValue => calibrator.MinMidiValue;

        public int CalibratorMaxMidiValue => calibrator.MaxMidiValue;

        /// <summary>
        /// Hook for subclasses; the base ignores the values.
        /// </summary>
        protected virtual void UpdateUI(float normalizedPosition, float noteValue, bool isSounding)
        {
        }

        /// <summary>
        /// Copies the calibrator's bounds only when they differ, recomputing midpoint and scale as
        /// Initialize does.
        /// </summary>
        protected virtual void UpdatePitchRange(int noteValue)
        {
            if (LowestMidiValue != calibrator.MinMidiValue || HighestMidiValue != calibrator.MaxMidiValue)
            {
                LowestMidiValue = calibrator.MinMidiValue;
                HighestMidiValue = calibrator.MaxMidiValue;
                midRangePitchPoint = (LowestMidiValue + HighestMidiValue) / 2;
                if (HighestMidiValue != LowestMidiValue)
                {
                    rangeProportion = visualRange / (HighestMidiValue - LowestMidiValue);
                }
            }
        }

        public virtual void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
        {
            if (state.IsInvalid())
            {
                return;
            }

            var floatNoteValue = state.AccurateMidiValue;
            var activity = state.ActivityLevel;
            var salience = state.SalienceLevel;

            var noteValue = Mathf.RoundToInt(floatNoteValue);

            // Every valid sample reaches the calibrator, whatever its activity.
            calibrator.AddPitchValue(noteValue, salience, activity);

            var isAccepted = activity > ActivityThreshold;

            float newNormalizedPos = 0.0f;
            if (isAccepted)
            {
                if (AutoAdjust)
                    UpdatePitchRange(noteValue);

                // E.g. midpoint 60 and 0.5 units per semitone put MIDI 64 at 2; unaccepted
                // samples, or AdjustToRange off, give 0.
                if (AdjustToRange)
                    newNormalizedPos = (floatNoteValue - midRangePitchPoint) * rangeProportion;
            }

            UpdateUI(newNormalizedPos, floatNoteValue, isAccepted);
        }
        public virtual void HandleEventEvaluated(EventSuccessAndTiming eventSuccessAndTiming) { }

        #endregion
    }
}
