/*
 * Base widget that feeds each valid voice sample into a VoiceRangeCalibrator, can follow the
 * calibrated range, and maps the sung pitch to a vertical offset passed to the overridable
 * UpdateUI. Initialize must run first, since it creates the runner and the calibrator that the
 * update handler uses.
 */
using Evaluation;
using static MidiUtilities;
using Drasaren.WelEvaluator;
using UnityEngine;

public class VoicePitchBase : MonoBehaviour, VoiceExerciseRunner.IClient, InteractiveVideoMenuPage.IInteractiveWidget {

    protected const float PitchPointSelectionDelaySeconds = .15f;
    protected const float ActivityThreshold = .7f;

    protected VoiceExerciseRunner exerciseRunner;

    /// <summary>
    /// Centre of the current MIDI range, rounded down by integer division: 48 and 61 give 54.
    /// </summary>
    protected float midRangePitchPoint;
    /// <summary>
    /// Offset units per semitone, which is visualRange over the range width; visualRange is not
    /// assigned in this class, and while it is 0 every offset is 0.
    /// </summary>
    protected float rangeProportion;
    protected float visualRange;

    protected VoiceRangeCalibrator calibrator;

    private WelEvaluator wel;

    public int LowestMidiValue { get; set; }
    public int HighestMidiValue { get; set; }
    public bool AdjustToRange { get; set; }
    public bool AutoAdjust { get; set; }

    public int CalibratorMinMidiValue
    {
        get { return calibrator.MinMidiValue; }
    }

    public int CalibratorMaxMidiValue
    {
        get { return calibrator.MaxMidiValue; }
    }

    protected virtual void OnDestroy () {
        Disposable.SafeDispose (ref exerciseRunner);
    }

    public virtual void Initialize (WelEvaluator welEvaluator) {
        wel = welEvaluator;
        CreateExerciseRunner ();

        calibrator = new VoiceRangeCalibrator ();
        // Equal bounds, as when both are left at 0, fall back to the full range from 0 to
        // MaximumMidiNoteNumber.
        if (LowestMidiValue == HighestMidiValue) {
            LowestMidiValue = 0;
            HighestMidiValue = MidiUtilities.MaximumMidiNoteNumber;
        }

        midRangePitchPoint = (LowestMidiValue + HighestMidiValue) / 2;
        // Skipped for an empty range to avoid dividing by zero; the previous proportion is kept.
        if (HighestMidiValue != LowestMidiValue)
            rangeProportion = visualRange / (HighestMidiValue - LowestMidiValue);
            
        VoiceEvaluationState.BuildIndex (PitchPointSelectionDelaySeconds);
    }

    private void CreateExerciseRunner () {
        try {
            Disposable.SafeAssign (ref exerciseRunner, new VoiceExerciseRunner (wel, this));
        } catch (System.ArgumentException ex) {
            Debug.LogWarning (ex.ToString ());
        }
    }

    protected virtual void UpdateUI (float yCoord, float accuratePitch, bool activityIsAccepted) {
    }

    /// <summary>
    /// Copies the calibrator's bounds when either one differs, then recomputes the centre and the
    /// scale from them.
    /// </summary>
    protected virtual void UpdatePitchRange (int pitch) {
        if (LowestMidiValue != calibrator.MinMidiValue || HighestMidiValue != calibrator.MaxMidiValue) {
            LowestMidiValue = calibrator.MinMidiValue;
            HighestMidiValue = calibrator.MaxMidiValue;

            midRangePitchPoint = (LowestMidiValue + HighestMidiValue) / 2;
            if (HighestMidiValue != LowestMidiValue)
                rangeProportion = visualRange / (HighestMidiValue - LowestMidiValue);

        }
    }

    #region EVALUATION UPDATE

    /// <summary>
    /// Every valid sample reaches the calibrator, but range updates and the offset happen only
    /// above ActivityThreshold; otherwise UpdateUI gets 0. For example, a range of 48 to 72 with
    /// visualRange 240 gives 10 per semitone, so pitch 63 against centre 60 gives 30.
    /// </summary>
    virtual public void HandleVoiceEvaluationUpdate (VoiceEvaluationState state) {
        if (state.IsInvalid())
            return;

        float accuratePitch = state.AccurateMidiValue;
        float activityLevel = state.ActivityLevel;
        float salienceLevel = state.SalienceLevel;
        int midiVal = Mathf.RoundToInt (accuratePitch);

        calibrator.AddPitchValue (midiVal, salienceLevel, activityLevel);
        bool activityIsAccepted = activityLevel > ActivityThreshold;

        float yCoord = 0f;
        if (activityIsAccepted)
        {
            if (AutoAdjust)
                UpdatePitchRange (midiVal);

            if (AdjustToRange)
                yCoord = (accuratePitch - midRangePitchPoint) * rangeProportion;       
        }

        UpdateUI (yCoord, accuratePitch, activityIsAccepted);
    }

    virtual public void HandleEventEvaluated (EventSuccessAndTiming eventSuccess) {
    }

    #endregion
}
