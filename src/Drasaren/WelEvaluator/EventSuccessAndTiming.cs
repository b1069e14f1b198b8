/*
 * Builds an immutable per-event result from an evaluator event. It holds success, timing offset
 * and accepted duration, and on failure a guess at which neighbouring string or fret was hit
 * instead. The constructor copies the event data and applies the static cheat switch. It then
 * calls the two interpretation helpers, but only when the event failed. String interpretation
 * tries the lower neighbour, the higher neighbour and the mirrored string in that order, each
 * tested by PlayedNoteMatchesRelativeFret, and the first match wins.
 */
using System;
using System.Linq;
using MusicRepresentations;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /*
     * \brief this is used to both estimate/calibrate the mic/instrument 
     * latency, and for deaf/fail detection. 
     */
    public struct EventSuccessAndTiming
    {
        #region Event interpretation

        public enum WrongStringType
        {
            None = 0,
            HigherInPitch = 1,
            LowerInPitch = 2,
            Opposite = 3,
            NoEvent = 4, // no played note to interpret
            WrongInstrument = 5, // what was heard is not the instrument's
            /// <summary>
            /// Fine is an alias of None, so both compare equal to zero.
            /// </summary>
            Fine = None
        }

        public enum WrongFretType
        {
            None = 0,
            HigherInPitch = 1,
            LowerInPitch = 2,
            NoEvent = 3, // no played note to interpret
            Fine = None
        }
        #endregion

        /// <summary>
        /// Static and mutable, so setting it affects every result built afterwards, including
        /// EventTiming, which reads the same flag.
        /// </summary>
        public static bool CheatModeEnabled = false;
        internal readonly int evaluatorEventIndex;

        /// <summary>The index of the evaluated event among the evaluator's events.</summary>
        public int EventId => evaluatorEventIndex;

        public readonly ExerciseEvent Event;

        public readonly bool Success;

        public readonly TimeSpan? TimingOffset;

        public readonly TimeSpan? AcceptedDuration;

        public readonly byte MetricsChip;

        public readonly EvaluationMode EvaluationMode;

        public readonly bool TimingFeedbackAlreadyGiven;

        public readonly int? WrongStringIndex;

        public readonly int? WrongFretRelativeIndex;

        public readonly WrongStringType WrongStringKind;

        public readonly WrongFretType WrongFretKind;

        internal EventSuccessAndTiming(
            int indexOfEvaluatorEvent,
            EvaluatorEvent eventEvaluatorData,
            sbyte[] openStringPitches,
            EvaluationMode evaluationMode)
        {
            Event = eventEvaluatorData.Event;
            evaluatorEventIndex = indexOfEvaluatorEvent;
            MetricsChip = eventEvaluatorData.aggregates;
            EvaluationMode = evaluationMode;
            TimingFeedbackAlreadyGiven = eventEvaluatorData.timingFeedbackAlreadyGiven;
            AcceptedDuration = eventEvaluatorData.swipeDuration;
            // In cheat mode the event counts as a hit with zero timing offset, which also skips
            // the wrong-string and wrong-fret interpretation below.
            if (CheatModeEnabled)
            {
                Success = true;
                TimingOffset = TimeSpan.Zero;
            }
            else
            {
                Success = eventEvaluatorData.pluckSuccess;
                TimingOffset = eventEvaluatorData.TimeOffset;
            }

            if(Success == false)
            { 
                WrongStringKind = InterpretWrongStringType(
                    eventEvaluatorData, 
                    openStringPitches, 
                    out WrongStringIndex);

                WrongFretKind = InterpretWrongFretType(
                    eventEvaluatorData, 
                    openStringPitches, 
                    out WrongFretRelativeIndex);
            }
            else
            {
                // Successful events carry no wrong-note data: both indices are null and both kinds
                // are None.
                WrongStringIndex = null;
                WrongFretRelativeIndex = null;
                WrongStringKind = WrongStringType.None;
                WrongFretKind = WrongFretType.None;
            }
        }

        private static WrongFretType InterpretWrongFretType(
            EvaluatorEvent eventEvaluatorData,
            sbyte[] openStringPitches,
            out int? wrongFretRelativeIndex)
        {
            wrongFretRelativeIndex = null;
            var loudestSNPD = eventEvaluatorData.pitchDeviationToNearest;
            var detectionConfidence = eventEvaluatorData.detectionConfidence;
            // A zero deviation means the nearest detected pitch matched, and a confidence under
            // 0.5 is treated as too uncertain to judge. Both cases yield None with a null index.
            if(loudestSNPD == 0 || detectionConfidence < 0.5f)
            {
                return WrongFretType.None;
            }

            // The signed semitone deviation itself becomes the relative index. For example, -2
            // gives LowerInPitch with index -2, and 3 gives HigherInPitch with index 3.
            wrongFretRelativeIndex = loudestSNPD;
            return wrongFretRelativeIndex < 0 ? 
                WrongFretType.LowerInPitch : 
                WrongFretType.HigherInPitch;
        }

        private static WrongStringType InterpretWrongStringType(
            EvaluatorEvent eventEvaluatorData,
            sbyte[] openStringPitches,
            out int? wrongStringIndex)
        {
            wrongStringIndex = null;
            var loudestSNPD = eventEvaluatorData.pitchDeviationToNearest;
            var detectionConfidence = eventEvaluatorData.detectionConfidence;
            // Only events with exactly one pitched string are interpreted. Chords, a zero
            // deviation or low confidence return None.
            if(eventEvaluatorData.FretsAndActions.GetPitchedStringCount() != 1 || 
                loudestSNPD == 0 || detectionConfidence < 0.5f)
            {
                return WrongStringType.None;
            }

            // The active string's fret is read through the IFrets indexer and passed as the finger
            // value to each match test.
            int loudestStringId = eventEvaluatorData.getSingleNoteActiveStringId();
            sbyte loudestFretValue = ((IFrets)eventEvaluatorData.FretsAndActions)[loudestStringId];
            // The neighbour checks guard the array bounds and skip strings whose open pitch is
            // negative. The lower neighbour is tested before the higher one, so if both match,
            // LowerInPitch is reported.
            if(loudestStringId > 0 && 
               openStringPitches[loudestStringId - 1] >= 0 &&
               PlayedNoteMatchesRelativeFret(
                   openStringPitches[loudestStringId],
                   openStringPitches[loudestStringId - 1],
                   loudestSNPD,
                   loudestFretValue))
            {
                wrongStringIndex = loudestStringId - 1;
                return WrongStringType.LowerInPitch; 
            }

            int numOpenStrings = openStringPitches.Length;
            if (loudestStringId < numOpenStrings - 1 && 
                openStringPitches[loudestStringId + 1] >= 0 &&
                PlayedNoteMatchesRelativeFret(
                    openStringPitches[loudestStringId],
                    openStringPitches[loudestStringId + 1],
                    loudestSNPD,
                    loudestFretValue))
            {
                wrongStringIndex = loudestStringId + 1;
                return WrongStringType.HigherInPitch;
            }

            // SSOT for mirrored index: GetRelativeOppositeIndex,
            // getNoteExpectedPitch(), IsPitchOfStringRelativeToFret()
            int numTunedStrings = openStringPitches.Count(pitch => pitch > 0);
            // This simplifies to numTunedStrings - loudestStringId - 1, the mirrored index. With
            // six tuned strings, string 1 maps to 4 and string 0 maps to 5.
            int wrongStringIndexByRelativeFret = loudestStringId + numTunedStrings - loudestStringId * 2 - 1;
            if (wrongStringIndexByRelativeFret >= 0 &&
                wrongStringIndexByRelativeFret < numOpenStrings &&
                openStringPitches[wrongStringIndexByRelativeFret] >= 0 &&
                PlayedNoteMatchesRelativeFret(
                openStringPitches[loudestStringId], 
                openStringPitches[wrongStringIndexByRelativeFret], 
                loudestSNPD,
                loudestFretValue))
            {
                wrongStringIndex = wrongStringIndexByRelativeFret;
                return WrongStringType.Opposite;
            }

            // No candidate string explains the deviation, so the index stays null.
            return WrongStringType.None;
        }

        /*
         * \brief true if note played on target string, with pitch deviated
         * same way as one fret would do. Args stringPitch and fret are
         * assumed to be the real pitch of that string id, and some finger
         * position, possibly open.
         */
        private static bool PlayedNoteMatchesRelativeFret(
            int wrongStringPitch, 
            int correctStringPitch, 
            int relativeFret,
            int finger)
        {
            // Example: open pitches 40 and 45 with a deviation of 5 match on this first test. With
            // a fret of 2 and a deviation of 3, the second test matches instead, since 40 + 3 + 2
            // = 45.
            if (correctStringPitch == wrongStringPitch + relativeFret)
            {
                return true;
            }

            if (correctStringPitch == (wrongStringPitch + relativeFret + finger))
            {
                return true;
            }

            return false;
        }
    }
}
