using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /**
     * \brief contains gesture timing/quality feedback, if determinable frame 
     * wise. Boolean fields can be false even if result is the expected 
     * and determinable, because while some types of criteria are met the
     * gesture quality criteria is not yet met.
     */
    public struct PianoCalibrationEvaluationArgs
    {
        internal readonly int evaluatorEventIndex;

        public readonly bool Success;

        public readonly sbyte MidiNote;

        public readonly sbyte LoudestSingleNotePitchDeviationSemitones;

        public readonly float LoudestSingleNoteDetectionConfidence;

        public readonly bool ConfidentlyIncorrectNote;

        internal PianoCalibrationEvaluationArgs(
            int indexOfEvaluatorEvent,
            EvaluatorEvent eventEvaluatorData,
            sbyte[] openStringPitches)
        {
            evaluatorEventIndex = indexOfEvaluatorEvent;
            Success = eventEvaluatorData.pluckSuccess;
            MidiNote = eventEvaluatorData.getSingleNoteMIDIValue(openStringPitches);
            LoudestSingleNotePitchDeviationSemitones = eventEvaluatorData.pitchDeviationToNearest;
            LoudestSingleNoteDetectionConfidence = eventEvaluatorData.detectionConfidence;
            // Only a miss with a nonzero deviation at confidence 0.5 or above counts as a
            // confidently wrong note. The 0.5 matches the wrong-string and wrong-fret checks.
            ConfidentlyIncorrectNote =
                eventEvaluatorData.pluckMiss &&
                eventEvaluatorData.pitchDeviationToNearest != 0 &&
                eventEvaluatorData.detectionConfidence >= 0.5f;
        }
    }
}
