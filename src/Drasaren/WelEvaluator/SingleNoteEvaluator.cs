/*
 * Scores one single-note event from either MIDI input or microphone salience frames, then writes
 * the outcome, reject reason and pitch details into the event. Evaluate finds the event's active
 * string and dispatches on the input type. The audio path lets EvaluationFunctions.EvaluateEvent
 * pick an onset frame. It then averages the expected note's salience and its neighbours over a
 * window of the circular frame buffer and builds a weighted score and punch measures from
 * per-instrument tables. findPlayedPitch and GetConnectionScore decide which pitch was actually
 * heard, feeding the mistuning and octave checks. In playingRecording, rejected notes also get an
 * encoded pitch shift added to their reason code.
 */
using System;
using Drasaren.VectorToolsAPI;
using UnityEngine;
using MusicRepresentations;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Method object for single note evaluation.
    /// </summary>
    class SingleNoteEvaluator
    {
        float tolerance_first_scalar;
        float tolerance_second_scalar_mistuned;
        int nStrings;

        /// <summary>
        /// One onset time per string, filled by GetEventMidiNoteCounts and read for the active
        /// string on a MIDI hit.
        /// </summary>
        private TimeSpan[] stringOnsetTimes = new TimeSpan[6];

        public SingleNoteEvaluator(float tolerance_first_scalar, float tolerance_second_scalar_mistuned)
        {
            this.tolerance_first_scalar = tolerance_first_scalar;
            this.tolerance_second_scalar_mistuned = tolerance_second_scalar_mistuned;
            this.nStrings = 6;

            // Defaults for the limits on the fourth- and fifth-neighbour ratios, used only by the
            // audio path.
            FourthNeighbourLimit = 1.1f;
            FifthNeighbourLimit = 1.3f;
        }

        public void Evaluate(int select_from, EvaluationMode evaluation_mode, UserInputType userInputType,
                            bool suppress_strummed, ref int waitCounter, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];
            // Progress is cleared before the checks below, so it stays cleared even when they
            // return early.
            event_.SetEventProgress(false);
            int activeStringId = event_.getSingleNoteActiveStringId();

            // -1 means no single active string could be found; nothing is written to the event.
            if (activeStringId == -1)
            {
                Debug.LogError("Active string of single note is unclear. Not evaluating at all.");
                return;
            }

            if (userInputType == UserInputType.Audio)
            {
                // Piano is refused on the audio path, which depends on strings and frets.
                if (parent.SelectedInstrument == Instrument.Piano)
                {
                    Debug.LogError("Entering fretted note evaluation with piano");
                    return;
                }
                evaluateFromAudio(select_from, activeStringId, evaluation_mode, suppress_strummed, ref waitCounter, parent);
            }
            else if (userInputType == UserInputType.MIDI)
            {
                EvaluateFromMidi(select_from, activeStringId, evaluation_mode, ref waitCounter, parent);
            }
            else {
                Debug.LogError($"Unknown userInputType {userInputType}");
            }
        }

        public void EvaluateFromMidi(int select_from, int virtual_string_idx, EvaluationMode evaluation_mode,
                            ref int waitCounter, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];

            // Counts this event's MIDI notes into full sounds and noise and writes per-string
            // onset times into stringOnsetTimes.
            parent.GetEventMidiNoteCounts(out int fullSoundCount, out int noiseCount, out int fullSoundMidiPitch,
                           event_.qualityByStringMaybe,
                           stringOnsetTimes, event_, evaluation_mode);

            // playingRecording needs at least one full sound and no noise; waitForNote accepts any
            // full sound, even with noise.
            if (evaluation_mode == EvaluationMode.playingRecording && fullSoundCount >= 1 && noiseCount == 0 ||
                evaluation_mode == EvaluationMode.waitForNote && fullSoundCount >= 1) {
                event_.detectedOnsetTime = stringOnsetTimes[virtual_string_idx];
                event_.resultPercent = 100.0f;
                event_.reasonCode = 0;
                event_.exEventRejectReason = ExEventRejectReason.none;
                event_.loudness = 1.0f;
                waitCounter = 0;
            }
            else {
                ExEventRejectReason rejectReason;
                // Nothing heard at all is reported as punch, and noise without a full sound as
                // tonality; both score 0.
                if (fullSoundCount == 0 && noiseCount == 0) {
                    rejectReason = ExEventRejectReason.punch;
                    event_.resultPercent = 0.0f;
                }
                else {
                    rejectReason = ExEventRejectReason.tonality;
                    event_.resultPercent = 0.0f;
                }
                event_.reasonCode = (byte) rejectReason;
                event_.exEventRejectReason = rejectReason;
            }

            // A pitch deviation is recorded only when noise was heard without any full sound:
            // fullSoundMidiPitch minus the string's expected note, with confidence 1.
            if (fullSoundCount > 0) {
                event_.pitchDeviationToNearest = 0;
                event_.detectionConfidence = 0.0f;
            }
            else if (noiseCount == 0) {
                event_.pitchDeviationToNearest = 0;
                event_.detectionConfidence = 0.0f;
            }
            else {
                int stringMidi = FretsAndActions.GetMidiOnString(event_.FretsAndActions, parent.tuning, virtual_string_idx);
                event_.pitchDeviationToNearest = (sbyte) (fullSoundMidiPitch - stringMidi);
                event_.detectionConfidence = 1.0f;
            }

            if (evaluation_mode == EvaluationMode.playingRecording) {
                // Results under 70 add 16 times the EncodePitchShift code to reasonCode; e.g. a
                // deviation of -2 encodes as 13 and adds 208.
                if (event_.resultPercent < 70.0f) {
                    event_.reasonCode += (byte) (16 * EncodePitchShift(event_.pitchDeviationToNearest));
                }
            }

            event_.resultByActiveStringHaveChanged(false);
        }

        private void evaluateFromAudio(int select_from, int virtual_string_idx, EvaluationMode evaluation_mode, bool suppress_strummed,
                                       ref int waitCounter, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];
            // Frames form a circular buffer: lastEvalFrameId is the newest frame and nMicGtr the
            // slot after it, where reading stops; e.g. with 64 frames and newest 63, nMicGtr wraps
            // to 0.
            SalienceFrame[] miceds = parent.evaluationFrames;
            int nMicTotal = parent.lastEvalFrameId;
            int nMicGtr = (nMicTotal + 1) % miceds.Length;
            int lowestPitch = parent.vMinMidi;

            sbyte currentStringPitch = FretsAndActions.GetMidiOnString(event_.FretsAndActions, parent.tuning, virtual_string_idx);

            // number of notes
            int nNotes = miceds[0].noteSals.Length;

            // suppress_strummed selects row 1 of the parameter tables and lets the neighbour check
            // be skipped below.
            int level = suppress_strummed ? 1 : 0;
            int fret = SingleNoteParameters.StringColumn(parent.SelectedInstrument, currentStringPitch, virtual_string_idx, event_.safeMicID, null);
            // Threshold rows hold blocks of nStrings columns indexed by the StringColumn result,
            // so column 2 reads entries 2, 8 and 14.
            float tolerance_1 = PunchToleranceScale * SingleNoteParameters.singleNoteThreshs[level, fret + nStrings*0];
            float tolerance_2 = RelativePunchToleranceScale * SingleNoteParameters.singleNoteThreshs[level, fret + nStrings];
            float tolerance_3 = SingleNoteParameters.singleNoteThreshs[level, fret + nStrings*2];

            int startIdx;
            float onset;
            int anchorIdx;
            // Picks the onset frame startIdx and an anchor index for this event; its return value
            // marks the note as mistuned, which blocks acceptance below.
            bool isMistuned = EvaluationFunctions.EvaluateEvent(out startIdx, out onset,
                                              select_from, ExerciseEventType.singleNote, evaluation_mode, parent,
                                              waitCounter, out anchorIdx,
                                              EvaluationSettings.notePointsEvalWindow,
                                              PeakAndLevelFeature.nDiffSals,
                                              currentStringPitch - lowestPitch, tolerance_2, null);

            // Parameter rows have 30 entries per mic ID in five blocks of nStrings; e.g. column 2
            // with mic 1 reads biasWeight at 2 + 12 + 30 = 44.
            int fretIdx = event_.safeMicID;
            // The salience weight combines the constructor scalars as first plus second times the
            // table entry.
            float salienceWeight = tolerance_first_scalar + tolerance_second_scalar_mistuned * SingleNoteParameters.singleNotePars[level, fret + 30*fretIdx];
            float meanSalWeight = SingleNoteParameters.singleNotePars[level, fret + nStrings + 30*fretIdx];
            float biasWeight = SingleNoteParameters.singleNotePars[level, fret + 2*nStrings + 30*fretIdx];
            float neighbourWeight = SingleNoteParameters.singleNotePars[level, fret + 3*nStrings + 30*fretIdx];
            float neighbourLimit = SingleNoteParameters.singleNotePars[level, fret + 4*nStrings + 30*fretIdx];

            int n_traceControl = parent.offsetLocator.fineTuningInputBuffer.Length;
            // The fine-tuning buffer is summed with += across frames, so it must be cleared first.
            parent.offsetLocator.ClearInputBuffer();
            float fineTuningMaxSal = 0.0f;

            // Fine-tuning data is gathered only in playingRecording, for notes strictly inside the
            // note range, and only when neither this event nor the previous one carries
            // expressions.
            bool gatherFineTuning = currentStringPitch > lowestPitch && currentStringPitch < lowestPitch + nNotes - 1 && evaluation_mode == EvaluationMode.playingRecording && event_.expressions == null &&
                           (select_from == 0 || parent.events[select_from-1].expressions == null);

            float max_salience = 0.0f;
            float sum_noteSals = 0.0f;
            float sum_rawNoteSals = 0.0f;
            float sum_meanSal = 0.0f;
            float sum_neighbour1Max = 0.0f;
            float sum_neighbour3 = 0.0f;
            float sum_neighbour4Max = 0.0f;
            float sum_neighbour5 = 0.0f;
            float sum_neighbour7 = 0.0f;
            float sum_neighbour8 = 0.0f;
            float sum_neighbour11 = 0.0f;
            float sum_neighbour12 = 0.0f;
            float sum_mics_crosstalk = 0.0f;

            int nNeighbourSummed = 0;

            int mIdx = startIdx;
            // Walks frames from the onset until the window after the onset's timestamp is passed
            // or the newest frame has been read, wrapping at the buffer's end.
            while (miceds[mIdx].timeStamp <= miceds[startIdx].timeStamp + EvaluationSettings.notePointsEvalWindow && mIdx != nMicGtr)
            {
                if (gatherFineTuning)
                {
                    // Centres a window of n_traceControl bins on the expected note's frequency
                    // index; e.g. five bins start two below it.
                    int stringIdx = parent.vFrequencyMases[currentStringPitch - lowestPitch] - (n_traceControl - 1)/2;

                    for (int n = 0; n < n_traceControl; n++)
                        parent.offsetLocator.fineTuningInputBuffer[n] += miceds[mIdx].sals[stringIdx+n];

                    fineTuningMaxSal += miceds[mIdx].maxSal;
                }

                float noteSal = miceds[mIdx].noteSals[currentStringPitch-lowestPitch];
                // Saliences are normalised by each frame's maximum, floored at sqrtEpsilon so a
                // silent frame does not divide by zero.
                float inverseMax = 1f/Mathf.Max(miceds[mIdx].maxSal, MathConstants.sqrtEpsilon);
                max_salience += noteSal*inverseMax;
                sum_rawNoteSals += miceds[mIdx].rawNoteSals[currentStringPitch-lowestPitch];
                sum_noteSals += noteSal;
                sum_meanSal += miceds[mIdx].meanSal * inverseMax;

                // Neighbours one and two semitones below and above are summed only when inside the
                // note range; bass also adds neighbours five and seven semitones away.
                if (currentStringPitch - 1 - lowestPitch >= 0)
                    sum_neighbour1Max += miceds[mIdx].noteSals[currentStringPitch-1-lowestPitch] * inverseMax;
                if (currentStringPitch + 1 - lowestPitch < nNotes)
                    sum_neighbour11 += miceds[mIdx].noteSals[currentStringPitch+1-lowestPitch] * inverseMax;
                if (currentStringPitch - 2 - lowestPitch >= 0)
                    sum_neighbour3 += miceds[mIdx].noteSals[currentStringPitch-2-lowestPitch] * inverseMax;
                if (currentStringPitch + 2 - lowestPitch < nNotes)
                    sum_neighbour12 += miceds[mIdx].noteSals[currentStringPitch+2-lowestPitch] * inverseMax;
                if (parent.SelectedInstrument == Instrument.Bass) {
                    if (currentStringPitch - 5 - lowestPitch >= 0)
                        sum_neighbour4Max += miceds[mIdx].noteSals[currentStringPitch-5-lowestPitch] * inverseMax;
                    if (currentStringPitch + 5 - lowestPitch < nNotes)
                        sum_neighbour5 += miceds[mIdx].noteSals[currentStringPitch+5-lowestPitch] * inverseMax;
                    if (currentStringPitch - 7 - lowestPitch >= 0)
                        sum_neighbour7 += miceds[mIdx].noteSals[currentStringPitch-7-lowestPitch] * inverseMax;
                    if (currentStringPitch + 7 - lowestPitch < nNotes)
                        sum_neighbour8 += miceds[mIdx].noteSals[currentStringPitch+7-lowestPitch] * inverseMax;
                }

                // Share of each frame's level left after crosstalk removal.
                sum_mics_crosstalk += miceds[mIdx].rmsMicMinusCrosstalk / (miceds[mIdx].rmsMicTotal+MathConstants.sqrtEpsilon);

                nNeighbourSummed += 1;
                mIdx += 1;
                if (mIdx == miceds.Length) mIdx = 0;
            }

            // Ratio of processed to raw salience of the expected note over the window, compared
            // with the crosstalk minimum below.
            float avg_noteSal_crosstalk = sum_noteSals / Mathf.Max(sum_rawNoteSals, MathConstants.sqrtEpsilon);

            // Sums become per-frame means over the frames read.
            max_salience /= (float) nNeighbourSummed;
            sum_noteSals /= (float)nNeighbourSummed;
            sum_meanSal /= (float)nNeighbourSummed;

            // For each neighbour distance, only the stronger side, below or above, is kept.
            sum_neighbour1Max = Mathf.Max(sum_neighbour1Max, sum_neighbour11);
            sum_neighbour1Max /= (float)nNeighbourSummed;

            sum_neighbour3 = Mathf.Max(sum_neighbour3, sum_neighbour12);
            sum_neighbour3 /= (float)nNeighbourSummed;

            sum_neighbour4Max = Mathf.Max(sum_neighbour4Max, sum_neighbour5);
            sum_neighbour4Max /= (float)nNeighbourSummed;

            sum_neighbour7 = Mathf.Max(sum_neighbour7, sum_neighbour8);
            sum_neighbour7 /= (float)nNeighbourSummed;
            sum_mics_crosstalk /= (float)nNeighbourSummed;

            bool force_score_zero = false;

            // Neighbour one becomes its excess over the expected note, floored at zero; neighbour
            // two's excess stays signed.
            sum_neighbour1Max -= max_salience;
            if (sum_neighbour1Max < 0)
                sum_neighbour1Max = 0;

            sum_neighbour3 -= max_salience;

            // Fourth and fifth neighbours become ratios to the expected note's salience, compared
            // against FourthNeighbourLimit and FifthNeighbourLimit.
            sum_neighbour4Max /= max_salience + MathConstants.sqrtEpsilon;
            // For instruments other than bass these sums stay zero, so both ratios are zero and
            // pass their limits.
            sum_neighbour7 /= max_salience + MathConstants.sqrtEpsilon;

            // A linear score with a constant bias term, clamped to 0–100; 70 and above passes the
            // score check.
            float evaluationPointsScore = salienceWeight*max_salience + meanSalWeight*sum_meanSal + biasWeight*1f + neighbourWeight*sum_neighbour1Max;
            evaluationPointsScore = Mathf.Clamp(evaluationPointsScore, 0f, 100f);

            // Punch is the expected note's salience rise at the onset frame over the newest
            // frame's micStdCubeRoot; relative punch divides the same rise by the onset frame's
            // largest rise.
            float punch = miceds[startIdx].nDiffSals[currentStringPitch-lowestPitch] / (miceds[nMicTotal].micStdCubeRoot+MathConstants.sqrtEpsilon);
            float punchRelative = miceds[startIdx].nDiffSals[currentStringPitch-lowestPitch] / (miceds[startIdx].maxDiffSal+MathConstants.sqrtEpsilon);

            event_.pitchOffsetSemitones = 0.0f;
            event_.micLevelAfterCrosstalk = sum_mics_crosstalk;

            // The score is stored per string whether or not the note is accepted.
            event_.qualityByStringMaybe[virtual_string_idx] = evaluationPointsScore;

            int mainIdx = startIdx;

            // mainIdx starts at the onset frame and is moved to the frame where the played pitch
            // was read; the deviation is that pitch minus the expected note.
            int selectedPitch = selectPlayedPitch(ref event_.detectionConfidence, ref mainIdx, currentStringPitch, select_from,
                                                  miceds, evaluation_mode, parent);
            event_.pitchDeviationToNearest = (sbyte) (selectedPitch - currentStringPitch);

            // The mistune flag counts against punch here but is not checked when choosing the
            // reject reason below.
            bool performing_punch_OK = punch > tolerance_1 && punchRelative > tolerance_2 && !isMistuned;
            bool performing_neighbour_OK = (
                sum_neighbour3 <= neighbourLimit &&
                sum_neighbour4Max <= FourthNeighbourLimit &&
                sum_neighbour7 <= FifthNeighbourLimit);

            // Acceptance needs score, punch, neighbour limits (unless strummed suppression),
            // crosstalk level, noise floor and the connection check; && evaluates left to right,
            // so the later checks run only if earlier ones pass.
            if (force_score_zero ||
                (evaluationPointsScore >= 70.0f && performing_punch_OK &&
                 (performing_neighbour_OK || suppress_strummed) &&
                 (avg_noteSal_crosstalk > WelEvaluator.MinimumNoteSalienceAfterCrosstalk(currentStringPitch) &&
                  isAboveNoiseFloor(currentStringPitch - lowestPitch, sum_noteSals, evaluation_mode, parent) &&
                  mistunedConnection(currentStringPitch == selectedPitch, event_.detectionConfidence, startIdx, select_from,
                                     miceds, evaluation_mode, parent))))
            {
                event_.detectedOnsetTime = miceds[startIdx].timeStamp;
                event_.resultPercent = evaluationPointsScore;
                event_.reasonCode = 0;
                event_.exEventRejectReason = ExEventRejectReason.none;

                // Relative punch serves as the loudness of an accepted note.
                event_.loudness = punchRelative;

                // An anchor index of 0 resets the caller's wait counter.
                if (anchorIdx == 0)
                {
                    waitCounter = 0;
                }

                if (gatherFineTuning)
                {
                    bool gatherAll = true;
                    // Hands the summed spectrum, summed frame maxima and crosstalk level for this
                    // string to offsetLocator.
                    parent.offsetLocator.AccumulateInputBuffer(virtual_string_idx, fineTuningMaxSal, gatherAll, event_.micLevelAfterCrosstalk);
                }
            }
            else {
                ExEventRejectReason rejectReason;
                // Reasons are tried in the order punch, crosstalk, score and neighbour limit, so a
                // note failing several checks reports the first one; other failures fall to
                // unClassified.
                if (!(punch > tolerance_1 && punchRelative > tolerance_2))
                    rejectReason = ExEventRejectReason.punch;
                else if (!(avg_noteSal_crosstalk > WelEvaluator.MinimumNoteSalienceAfterCrosstalk(currentStringPitch)))
                    rejectReason = ExEventRejectReason.micLevelAfterCrosstalk;
                else if (!(evaluationPointsScore >= 70.0f))
                    rejectReason = ExEventRejectReason.tonality;
                else if (!(sum_neighbour3 <= neighbourLimit))
                    rejectReason = ExEventRejectReason.negPoints;
                else
                    rejectReason = ExEventRejectReason.unClassified;

                event_.reasonCode = (byte)rejectReason;
                event_.exEventRejectReason = rejectReason;

                if (evaluation_mode == EvaluationMode.playingRecording)
                {
                    event_.reasonCode += (byte) (16 * EncodePitchShift(event_.pitchDeviationToNearest));

                    if (event_.expressions == null && (select_from == 0 || parent.events[select_from - 1].expressions == null))
                    {
                        // Difference between the strongest bin of the frame chosen by
                        // findPlayedPitch and the expected note's frequency index, divided by 7,
                        // written under the same no-expressions condition as fine tuning.
                        event_.pitchOffsetSemitones = (miceds[mainIdx].maxSalId - parent.vFrequencyMases[currentStringPitch - lowestPitch]) / 7.0f;
                    }
                }
            }

            event_.resultByActiveStringHaveChanged(false);
        }

        private int selectPlayedPitch(ref float connectionScore, ref int mainIdx,
                                      sbyte currentStringPitch, int select_from,
                                      SalienceFrame[] miceds, EvaluationMode evaluation_mode,
                                      WelEvaluator parent,
                                      sbyte? anchorPitch = null)
        {
            // Select fullsound maximum during three following microphone probes
            int selectedPitch = findPlayedPitch(ref mainIdx, select_from,
                                                miceds, evaluation_mode,
                                                parent, anchorPitch);

            // The salience and reference of the expected and the heard note at mainIdx feed the
            // connection score, which is written into connectionScore.
            int expectedNoteIdx = currentStringPitch - parent.vMinMidi;
            int playedNoteIdx = selectedPitch - parent.vMinMidi;
            connectionScore = GetConnectionScore(currentStringPitch == selectedPitch, miceds[mainIdx].noteSals[expectedNoteIdx], parent.noteSalienceReference[expectedNoteIdx], miceds[mainIdx].noteSals[playedNoteIdx], parent.noteSalienceReference[playedNoteIdx], playedNoteIdx, parent);
            return selectedPitch;
        }

        private int findPlayedPitch(ref int mainIdx, int select_from,
                                    SalienceFrame[] miceds, EvaluationMode evaluation_mode,
                                    WelEvaluator parent, sbyte? anchorPitch = null)
        {
            // Select fullsound maximum during three following microphone probes

            EvaluatorEvent event_ = parent.events[select_from];

            int nMicTotal = parent.lastEvalFrameId;
            int nMicGtr = (nMicTotal + 1) % miceds.Length;
            int nNotes = miceds[0].noteSals.Length;

            // In playingRecording, mainIdx is first moved to the frame with the largest salience
            // rise within the early and late tolerance around the onset; other modes keep the
            // caller's index.
            if (evaluation_mode == EvaluationMode.playingRecording)
            {
                TimeSpan tol_past = EvaluationSettings.EarlyTolerance(parent.evalTimeTolerance, parent.events, select_from);
                TimeSpan tol_future = EvaluationSettings.LateTolerance(parent.evalTimeTolerance, parent.events, select_from);
                EvaluationFunctions.FindFrameWithMaximumValueWithinTimeInterval(out mainIdx, nMicTotal, nMicGtr, event_.OnsetTime - tol_past, event_.OnsetTime + tol_future,
                                miceds, PeakAndLevelFeature.maxDiffSal, -1, -1.0f, null);
            }

            // Moves mainIdx up to two frames forward without reaching nMicGtr; e.g. from 10 it
            // ends at 12, or stays at 10 when 11 is nMicGtr.
            for (int i = 0, idx = mainIdx; idx != nMicGtr && i < 3; i++, idx = (idx+1) % miceds.Length)
            {
                mainIdx = idx;
            }

            // Without an anchor, the heard pitch is the note with the highest salience in that
            // frame, converted back to MIDI; with an anchor, the anchor is returned as is.
            if (!anchorPitch.HasValue)
            {
                var slice = miceds[mainIdx].noteSals.Slice(0, nNotes);
                int selectedNoteIdx = VectorAPI.FindMaxValueIndex(slice);
                return selectedNoteIdx + parent.vMinMidi;
            }
            else
                return anchorPitch.Value;
        }

        private bool isAboveNoiseFloor(int noteIdx, float mean_noteSal, EvaluationMode evaluation_mode, WelEvaluator parent)
        {
            // Mean salience must exceed twice the noise at this note; in playingRecording the
            // ratio falls with pitch, e.g. noteIdx 6 needs 1.0 and noteIdx 12 needs only a
            // positive ratio.
            float needed_salience_ratio = 2.0f;
            if (evaluation_mode == EvaluationMode.playingRecording) {
                needed_salience_ratio *= (12 - noteIdx) / 12.0f;
            }

            float[] noiseFloorEstimate = parent.noiseFloorEstimator.noiseFloorEstimate;
            float noise = parent.NoiseAtNote(noiseFloorEstimate, noteIdx, 0);
            return mean_noteSal / Mathf.Max(noise, MathConstants.sqrtEpsilon) > needed_salience_ratio;
        }

        private bool mistunedConnection(bool fullsound_max_is_current, float connectionScore, int startIdx, int select_from,
                                        SalienceFrame[] miceds, EvaluationMode evaluation_mode, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];
            int virtual_string_idx = event_.getSingleNoteActiveStringId();

            // Only waitForNote, or electric guitar with electricGuitarInputMode zero on strings 0, 1 or 5, checks
            // the connection; otherwise it passes.
            if (evaluation_mode == EvaluationMode.waitForNote || parent.SelectedInstrument == Instrument.ElectricGuitar && parent.electricGuitarInputMode == 0 &&
                (virtual_string_idx == 0 || virtual_string_idx == 1 || virtual_string_idx == 5)) {
                if (isOctaveConfusion(startIdx, select_from, miceds, evaluation_mode, parent)) {
                    return false;
                }
                return fullsound_max_is_current || connectionScore < 1.0f;
            }
            return true;
        }

        /// <summary>
        /// Checks whether the same fret on the opposite outer string is heard clearly instead.
        /// </summary>
        private bool isOctaveConfusion(int startIdx, int select_from,
                                       SalienceFrame[] miceds, EvaluationMode evaluation_mode, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];
            int virtual_string_idx = event_.getSingleNoteActiveStringId();
            // Applies only to electric guitar on strings 0 and 5; elsewhere no confusion is
            // reported.
            if (parent.SelectedInstrument != Instrument.ElectricGuitar || (virtual_string_idx != 0 && virtual_string_idx != 5)) {
                return false;
            }
            sbyte expected_midi = FretsAndActions.GetMidiOnString(event_.FretsAndActions, parent.tuning, virtual_string_idx);
            int other_string = virtual_string_idx == 0 ? 5 : 0;
            IFrets frets = event_.FretsAndActions;
            // Same fret on the other outer string: the fret of the active string plus the other
            // string's tuning.
            sbyte other_string_midi = (sbyte) (frets[virtual_string_idx] + parent.tuning[other_string]);
            float connectionScore = 0.0f;
            int mainIdx = startIdx;
            // Forces that other note through anchorPitch, so the score measures how clearly it
            // dominates the expected note; above 0.5 counts as confusion.
            selectPlayedPitch(ref connectionScore, ref mainIdx, expected_midi, select_from, miceds, evaluation_mode, parent, anchorPitch: other_string_midi);
            return connectionScore > 0.5f;
        }

        /// <summary>
        /// Packs a semitone shift into a four-bit code: e.g. +3 gives 3, -2 gives 13, +10 gives 7,
        /// -9 gives 9, and ±12 gives 8.
        /// </summary>
        public static byte EncodePitchShift(sbyte shift)
        {
            // Shifts by whole octaves get their own code.
            if (shift != 0 && (shift+60)%12 == 0) {
                return 8;
            }

            // Clamped to +7 and -6 so the code fits four bits; 8 is reserved for octaves.
            if (shift > 7) shift = 7;
            else if (shift < -6) shift = -6;

            // Negative shifts are stored as 15 + shift.
            if (shift < 0) shift = (sbyte) (15 + shift);

            return (byte) shift;
        }

        /// <summary>
        /// Returns 1 when the expected note has the highest salience; otherwise a measure of how
        /// clearly the note with the highest salience dominates the expected one.
        /// </summary>
        public static float GetConnectionScore(bool fullsound_max_is_current, float nextToMaxNoteSal, float counterNoteSal,
                                    float maxNoteSal, float maxNoteReference, int maxNoteIdx, WelEvaluator parent)
        {
            if (fullsound_max_is_current)
            {
                return 1.0f;
            }

            float[] noiseFloorEstimate = parent.noiseFloorEstimator.noiseFloorEstimate;
            float noise = parent.NoiseAtNote(noiseFloorEstimate, maxNoteIdx, 0);
            // A heard note at or below twice the noise at its index cannot dominate, so the score
            // is 0.
            if (maxNoteSal / (noise+MathConstants.sqrtEpsilon) <= 2.0f)
                return 0.0f;

            // Starts from the heard note's salience over the expected note's salience in the same
            // frame.
            float ratio = maxNoteSal/(nextToMaxNoteSal+MathConstants.sqrtEpsilon);

            float numerator = WelEvaluator.CompressSalience(counterNoteSal);
            float denominator = WelEvaluator.CompressSalience(maxNoteReference);
            // Corrects by the compressed references: when the heard note's reference is larger,
            // the ratio is divided by the full quotient, otherwise by its square root.
            if (denominator > numerator)
                ratio /= denominator / numerator;
            else
                ratio /= Mathf.Sqrt(numerator / denominator);

            // Linear map of the corrected ratio, floored at 0; e.g. a ratio of 1.3 gives about
            // 1.0, and ratios at or below 1 give 0.
            float quota = 0.67f * (ratio - 1) / 0.20000005f;
    
            if (quota < 0) quota = 0;
            return quota;
        }

        /// <summary>
        /// Static multipliers on the punch thresholds, shared by all instances.
        /// </summary>
        internal static float PunchToleranceScale = 1.0f;

        internal static float RelativePunchToleranceScale = 1.0f;

        /// <summary>
        /// Settable limits compared with the fourth- and fifth-neighbour ratios on the audio path.
        /// </summary>
        internal float FourthNeighbourLimit { get; set; }

        internal float FifthNeighbourLimit { get; set; }
    }
}
