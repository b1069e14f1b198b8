using System;
using System.Collections.Generic;
using Drasaren.VectorToolsAPI;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Evaluates a chord event (more than one pitched string struck together). From MIDI, each of its
    /// notes must be pressed within the tolerance of its onset (the first press is its onset). From the
    /// microphone, the frame of the strongest rise within the tolerance is its onset, and over the notes'
    /// evaluation window after it each of its notes must stand out: on average at least NoteShare of the
    /// frame's strongest salience, twice the background at the note, rise at the onset by at least
    /// OnsetShare of its salience there (struck then, not ringing on), and more than each neighbouring
    /// semitone that is not one of the chord's notes (a note heard only in the harmonics or the spread of
    /// played notes does not); and the strongest note a few frames after the onset (a single note's played
    /// pitch) must be one of the chord's. A chord with all its notes is played (100 points); with some, or
    /// with another note the strongest, the wrong notes were played (tonality); with none, nothing was
    /// (punch).
    /// </summary>
    internal static class ChordEvaluator
    {
        /// <summary>The least share of a frame's strongest salience that a chord's note reaches when it sounds.</summary>
        public const float NoteShare = 0.25f;

        /// <summary>The least share of a note's salience at the onset frame that its rise there reaches when it is struck.</summary>
        public const float OnsetShare = 0.25f;

        public static void Evaluate(int eventIndex, EvaluationMode mode, UserInputType input, WelEvaluator parent)
        {
            EvaluatorEvent chord = parent.events[eventIndex];
            int pitched = 0, heard = 0;
            bool chordLeads = true;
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
                var notes = new List<int>();
                for (int s = 0; s < chord.Event.StringCount && s < parent.tuning.Length; s++)
                    if (chord.FretsAndActions.StringHasPitch(s))
                        notes.Add(FretsAndActions.GetMidiOnString(chord.FretsAndActions, parent.tuning, s) - parent.vMinMidi);
                pitched = notes.Count;
                foreach (int note in notes)
                    if (rise > 0f && note >= 0 && note < WelEvaluator.NoteCount && Sounds(note, notes, start, stop, frames, parent))
                        heard++;
                int main = start;
                for (int i = 0, f = start; f != stop && i < 3; i++, f = (f + 1) % frames.Length)
                    main = f;
                chordLeads = notes.Contains(VectorAPI.FindMaxValueIndex(frames[main].noteSals));
                if (heard > 0)
                    onset = frames[start].timeStamp;
            }

            bool played = heard == pitched && pitched > 0 && chordLeads;
            chord.detectedOnsetTime = played ? onset : null;
            chord.resultPercent = played ? 100f : 0f;
            chord.exEventRejectReason = played ? ExEventRejectReason.none
                : heard > 0 ? ExEventRejectReason.tonality : ExEventRejectReason.punch;
            chord.reasonCode = (byte)chord.exEventRejectReason;
        }

        /// <summary>Whether the note of the chord's notes stands out over the evaluation window from the onset frame.</summary>
        private static bool Sounds(int note, List<int> notes, int start, int stop, SalienceFrame[] frames, WelEvaluator parent)
        {
            float share = 0f, salience = 0f, below = 0f, above = 0f;
            int count = 0;
            for (int i = start; i != stop && frames[i].timeStamp <= frames[start].timeStamp + EvaluationSettings.notePointsEvalWindow; i = (i + 1) % frames.Length)
            {
                float inverseMax = 1f / Mathf.Max(frames[i].maxSal, MathConstants.sqrtEpsilon);
                share += frames[i].noteSals[note] * inverseMax;
                salience += frames[i].noteSals[note];
                // Each neighbour is only read when its index lies inside the note range.
                if (note > 0)
                    below += frames[i].noteSals[note - 1] * inverseMax;
                if (note + 1 < WelEvaluator.NoteCount)
                    above += frames[i].noteSals[note + 1] * inverseMax;
                count++;
            }
            if (count == 0)
                return false;
            float noise = parent.NoiseAtNote(parent.noiseFloorEstimator.noiseFloorEstimate, note, 0);
            return share / count >= NoteShare && salience / count > 2f * Mathf.Max(noise, MathConstants.sqrtEpsilon)
                && frames[start].nDiffSals[note] >= OnsetShare * frames[start].noteSals[note]
                && (notes.Contains(note - 1) || share > below) && (notes.Contains(note + 1) || share > above);
        }
    }
}
