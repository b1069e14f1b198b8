/*
 * Runs the voice-range calibration step. Awake creates the range visualizer and gives it
 * CalibrationCompleted as its completion callback, and Initialize subscribes to the evaluator's
 * voice updates, which are forwarded to the visualizer. When the visualizer reports a lowest and
 * highest note, they are saved to user settings, the first calibration is marked done, and the
 * interactive event is cancelled.
 */
using System;
using UniRx;
using UnityEngine;

using static MidiUtilities;

namespace Drasaren.WelEvaluator
{
    public class VoicePitchRangeMinigame : MonoBehaviour, VoiceExerciseRunner.IClient, InteractiveVideoMenuPage.IEventHandler
    {

        #region Fields

        private readonly float? PitchPointSelectionDelaySeconds = null;

        [SerializeField]
        private VoiceRangeVisualizer voiceRangeVisualizerPrefab;

        private const float AcceptedActivityLevel = 0.7f;

        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        private IDisposable recordingHandle;
        
        private VoiceRangeVisualizer voiceRangeVisualizer;


        // EXPERIMENTAL
        private bool firstCalibration = true;
        private WelEvaluator wel;

		#endregion


		#region Unity events handler

		private void Awake()
        {
			VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);

			// Sets for assumed pitches
			VoiceEvaluator.PitchCurveTranspositionSemitones = 0;

            voiceRangeVisualizer = InstantiateExtensions.InstantiateAndPrepare(this, voiceRangeVisualizerPrefab);
            voiceRangeVisualizer.ResetUI(CalibrationCompleted);
        }

        public void Initialize(WelEvaluator evaluator)
        {
            wel = evaluator;
            // Clearing first means a repeated Initialize replaces the old subscription rather than
            // adding a second one.
            subscriptions.Clear();
            subscriptions.Add(wel.VoiceEvaluationUpdated.Subscribe(HandleVoiceEvaluationUpdate));
        }

        /// <summary>
        /// Releases the recording handle and every subscription.
        /// </summary>
        private void OnDestroy()
        {
            Disposable.SafeDispose(ref recordingHandle);
            subscriptions.Clear();
        }

        #endregion

        #region Private member and methods

        public void CalibrationCompleted(int lowest, int highest)
        {
            SaveCurrentRange(lowest, highest);
            InteractiveVideoMenuPage.Instance.CancelEvent();
        }

        public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
        {
            // firstCalibration is passed by reference, so the visualizer can change it between
            // updates.
            voiceRangeVisualizer.HandleVoiceEvaluationUpdate(state, ref firstCalibration);
        }

        public void HandleEventEvaluated(EventSuccessAndTiming eventSuccessAndTiming) { }

        private void SaveCurrentRange(int minMidiValue, int maxMidiValue)
        {
            // Stores the range and flags the first calibration as done.
            UserSettings.VoiceLowestMidi.Value = minMidiValue;
            UserSettings.VoiceHighestMidi.Value = maxMidiValue;
            UserSettings.IsFirstVoiceCalibrationDone.Value = true;
        }

		#endregion
	}
}
