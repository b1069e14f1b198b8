using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates a chord event (more than one pitched string struck together). From MIDI, each of its
    /// notes must be pressed within the tolerance of its onset (the first press is its onset). From the
    /// microphone, the frame of the strongest rise within the tolerance is its onset, and over the notes'
    /// evaluation window after it each of its notes must stand out: on average at least NoteShare of the
    /// frame's strongest salience, and twice the background at the note. A chord with all its notes is
    /// played (100 points); with some, the wrong notes were played (tonality); with none, nothing was
    /// (punch).
    /// </summary>
    internal static class ChordEvaluator
    {
        /// <summary>The least share of a frame's strongest salience that a chord's note reaches when it sounds.</summary>
        public const float NoteShare = 0.25f;

        public static void Evaluate(int eventIndex, EvaluationMode mode, UserInputType input, WelEvaluator parent)
        {
            EvaluatorEvent chord = parent.events[eventIndex];
            int pitched = 0, heard = 0;
            TimeSpan? onset = null;
            if (input == UserInputType.MIDI)
            {
                var stringOnsets = new TimeSpan[chord.qualityByStringMaybe.Length];
                int fullSounds, noise, pitch;
                parent.GetEventMidiNoteCounts(out fullSounds, out noise, out pitch, chord.qualityByStringMaybe, stringOnsets, chord, mode);
                for (int s = 0; s < chord.Event.StringCount && s < parent.tuning.Length && s < stringOnsets.Length; s++)
                {
                    if (!chord.FretsAndActions.StringHasPitch(s))
                        continue;
                    pitched++;
                    if (chord.qualityByStringMaybe[s] <= 0f)
                        continue;
                    heard++;
                    if (!onset.HasValue || stringOnsets[s] < onset.Value)
                        onset = stringOnsets[s];
                }
            }
            else
            {
                SalienceFrame[] frames = parent.evaluationFrames;
                int newest = parent.lastEvalFrameId;
                int stop = (newest + 1) % frames.Length;
                int start;
                float rise = EvaluationFunctions.FindFrameWithMaximumValueWithinTimeInterval(out start, newest, stop,
                    chord.OnsetTime - EvaluationSettings.EarlyTolerance(parent.evalTimeTolerance, parent.events, eventIndex),
                    chord.OnsetTime + EvaluationSettings.LateTolerance(parent.evalTimeTolerance, parent.events, eventIndex),
                    frames, PeakAndLevelFeature.maxDiffSal);
                for (int s = 0; s < chord.Event.StringCount && s < parent.tuning.Length; s++)
                {
                    if (!chord.FretsAndActions.StringHasPitch(s))
                        continue;
                    pitched++;
                    int note = FretsAndActions.GetMidiOnString(chord.FretsAndActions, parent.tuning, s) - parent.vMinMidi;
                    if (rise > 0f && note >= 0 && note < WelEvaluator.NoteCount && Sounds(note, start, stop, frames, parent))
                        heard++;
                }
                if (heard > 0)
                    onset = frames[start].timeStamp;
            }

            chord.detectedOnsetTime = heard == pitched && pitched > 0 ? onset : null;
            chord.resultPercent = heard == pitched && pitched > 0 ? 100f : 0f;
            chord.exEventRejectReason = heard == pitched && pitched > 0 ? ExEventRejectReason.none
                : heard > 0 ? ExEventRejectReason.tonality : ExEventRejectReason.punch;
            chord.reasonCode = (byte)chord.exEventRejectReason;
        }

        /// <summary>Whether the note stands out over the evaluation window from the onset frame.</summary>
        private static bool Sounds(int note, int start, int stop, SalienceFrame[] frames, WelEvaluator parent)
        {
            float share = 0f, salience = 0f;
            int count = 0;
            for (int i = start; i != stop && frames[i].timeStamp <= frames[start].timeStamp + EvaluationSettings.notePointsEvalWindow; i = (i + 1) % frames.Length)
            {
                share += frames[i].noteSals[note] / Mathf.Max(frames[i].maxSal, MathConstants.sqrtEpsilon);
                salience += frames[i].noteSals[note];
                count++;
            }
            if (count == 0)
                return false;
            float noise = parent.NoiseAtNote(parent.noiseFloorEstimator.noiseFloorEstimate, note, 0);
            return share / count >= NoteShare && salience / count > 2f * Mathf.Max(noise, MathConstants.sqrtEpsilon);
        }
    }
}
