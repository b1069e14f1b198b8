/*
 * Measures the singer's voice range. Awake sets up evaluation settings, the calibrator and a
 * visualizer, and Initialize subscribes to the evaluator's voice updates. Each update feeds the
 * rounded pitch to the calibrator and moves or resets the visualizer's indicator, but listening
 * starts only after a loud and clear enough sound. When the visualizer reports completion, the low
 * and high MIDI notes are saved and the interactive video event is cancelled.
 */
using System;
using UnityEngine;
using UniRx;
using Drasaren.WelEvaluator;

public class VoicePitchRangeMinigame : MonoBehaviour, VoiceExerciseRunner.IClient, InteractiveVideoMenuPage.IInteractiveWidget
{
    private const float PitchPointSelectionDelaySeconds = 0.25f;

    [SerializeField]
    private VoiceRangeVisualizer voiceRangeVisualizerPrefab;
    private IDisposable recordingHandle = null;
    private VoiceRangeVisualizer voiceRangeVisualizer;
    private VoiceRangeCalibrator calibrator;
    private WelEvaluator wel;
    private bool listeningActive = false;
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();
    /// <summary>
    /// This stays true until the starting range point is first sent to the visualizer, and it is
    /// never set back.
    /// </summary>
    private bool firstCalibration = true;


    private void Awake()
    {
        VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);
        VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
        calibrator = new VoiceRangeCalibrator();
        voiceRangeVisualizer = GetComponent<RectTransform>().InstantiateUGUI<VoiceRangeVisualizer>(voiceRangeVisualizerPrefab, false);
        voiceRangeVisualizer.ResetUI(CalibrationCompleted);
    }

    public void Initialize(WelEvaluator currentEvaluator)
    {
        wel = currentEvaluator;
        // Clearing first drops any subscription to an earlier evaluator, so calling Initialize
        // again leaves only one subscription.
        subscriptions.Clear();
        subscriptions.Add(wel.VoiceEvaluationUpdated.Subscribe(HandleVoiceEvaluationUpdate));
    }

    private void OnDestroy()
    {
        Disposable.SafeDispose(ref recordingHandle);
        subscriptions.Clear();
    }

    public void CalibrationCompleted(int MidiLow, int MidiHigh)
    {
        SaveCurrentRange(MidiLow, MidiHigh);
        MenuPage<InteractiveVideoMenuPage>.Instance.CancelEvent();
    }

    public void HandleVoiceEvaluationUpdate(VoiceEvaluationState evaluationState)
    {
        if (evaluationState.IsInvalid()) return;

        float pitchMidiValue = evaluationState.AccurateMidiValue;
        float currentActivityLevel = evaluationState.ActivityLevel;
        float currentSalienceLevel = evaluationState.SalienceLevel;

        // The calibrator gets the nearest whole note, so 60.4 becomes 60, while the indicator
        // below uses the unrounded pitch.
        int currentMidiNote = Mathf.RoundToInt(pitchMidiValue);
        bool pointAdded = calibrator.AddPitchValue(currentMidiNote, currentSalienceLevel, currentActivityLevel);
        int currentOctave = MidiUtilities.GetMidiNoteOctave(currentMidiNote);
        string noteOctave = NoteNames.MidiNoteToCommonNoteName(currentMidiNote) + currentOctave;

        // The first point accepted after listening starts becomes both ends of the initial range.
        if(pointAdded && listeningActive && firstCalibration)
        {
            firstCalibration = false;
            voiceRangeVisualizer.StartingRangePoint(currentMidiNote, currentMidiNote);
        }

        if (currentActivityLevel > 0.7f && listeningActive)
        {
            voiceRangeVisualizer.UpdateValue(pitchMidiValue, noteOctave, 0f);
        }
        else
        {
            voiceRangeVisualizer.ResetIndicator(noteOctave);
        }

        // Listening turns on once activity is above 0.7 and salience is above 0.25, and the
        // calibrator is reset at that moment. Because this check runs last, the update that starts
        // listening reaches the calibrator before the reset and is not drawn as a value.
        if(currentActivityLevel > 0.7f
        && currentSalienceLevel > 0.25f 
        && !listeningActive)
        {
            calibrator.Reset();
            listeningActive = true;
        }
    }

    public void HandleEventEvaluated(EventSuccessAndTiming r)
    {
    }

    private void SaveCurrentRange(int MidiLow, int MidiHigh)
    {
        PrivarenSettings.VoiceLowestMidiValue = MidiLow;
        PrivarenSettings.VoiceHighestMidiValue = MidiHigh;
        PrivarenSettings.IsFirstVoiceCalibrationDone = true;
    }
}
