/*
 * Tracks bend expressions on single-note events with a pool of BendEvaluator trackers. Each pool
 * slot is tagged in a parallel list with the event and string that own it. EvaluateBends first
 * frees slots whose owner no longer qualifies. It then walks the scheduler's active events, and
 * for each bend on a one-string event it claims a tracker and feeds it the frames seen so far.
 * evaluateSingleNoteWithBends does the same for one event and frees that event's slots once a
 * result exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LanleTor;
using MusicRepresentations;
using UnityEngine;
using Drasaren.VectorToolsAPI;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Method object for detecting bends.
    /// </summary>
    class PolyBendEvaluator
    {
        /// <summary>
        /// Tracker pool whose entries are reset and reused when claimed; bends and bendOwners are
        /// always grown together so their indices match.
        /// </summary>
        private List<BendEvaluator> bends;
        private List<float> bendOwners;  // Parallel to bends: owning event index plus a tenth of the string index, or -1 when free.
        private int nStrings;      // = 6
        private float tolerance;
        private float tolerance_first_scalar;
        private float tolerance_second_scalar_mistuned;

        public PolyBendEvaluator(bool skipPreallocation, float tolerance, float tolerance_first_scalar, float tolerance_second_scalar_mistuned)
        {
            this.tolerance_first_scalar = tolerance_first_scalar;
            this.tolerance_second_scalar_mistuned = tolerance_second_scalar_mistuned;
            this.tolerance = tolerance;

            nStrings = 6;

            initBends(tolerance, skipPreallocation);
        }

        /// <summary>
        /// Creates the empty lists; unless skipped, two free trackers are added so the first bends
        /// need no allocation during evaluation.
        /// </summary>
        void initBends(float tolerance, bool skipPreallocation)
        {
            bends = new List<BendEvaluator>();
            bendOwners = new List<float>();

            if (skipPreallocation) return;

            for (int pIdx = 0; pIdx < 2; pIdx++ )
            {
                bends.Add(new BendEvaluator(
                                  7, 
                                  4,
                                  tolerance,
                                  EvaluationSettings.singleNoteBendEvalWindow,
                                  BendEvaluationMode.performingExercise));
                bendOwners.Add(-1.0f);
            }
        }

        /// <summary>
        /// A null array counts as evaluated and null entries are skipped, so only a present
        /// expression with evaluationWasDone false makes this return false.
        /// </summary>
        public static bool AllExpressionsEvaluated(ExpressionEvaluation[] expressions)
        {
            if (expressions == null) return true;

            for (int idx=0; idx<expressions.Length; idx++)
            {
                if (expressions[idx] != null)
                {
                    if (expressions[idx].evaluationWasDone == false)
                        return false;
                }
            }
            return true;
        }

        public void EvaluateBends(EvaluationMode evaluation_mode, WelEvaluator parent)
        {
            if (bends == null) return;

            IList<EvaluatorEvent> events = parent.events;
            ScoreState scheduler = parent.scoreState;

            // Stale slots are released before the pass so their trackers can be claimed again by
            // the events visited below.
            releaseStaleBends(scheduler, evaluation_mode, events);
            // Restarts the scheduler's active-event cursor; NextActiveEventIndex returns -1 once
            // no active event is left.
            scheduler.ResetActiveEventIteration();
            int eventIdx;
            while ((eventIdx=scheduler.NextActiveEventIndex()) != -1)
            {
                ExpressionEvaluation[] expressions = events[eventIdx].expressions;
                if (expressions == null)
                    continue;

                int virtual_string_idx;
                // Expects each expressions array to hold at least nStrings entries, one per
                // string.
                for (virtual_string_idx = 0; virtual_string_idx < nStrings; virtual_string_idx++)
                {
                    ExpressionEvaluation expression = expressions[virtual_string_idx];
                    // In playingRecording, expressions already flagged by evaluationWasDone are skipped.
                    if (expression == null || evaluation_mode == EvaluationMode.playingRecording && expression.evaluationWasDone)
                        continue;

                    // Only bends on events with exactly one pitched string are tracked; anything
                    // else is logged below and skipped.
                    if (ExpressionTypeExtensions.IsBend(expression.type) && events[eventIdx].pitchedStringCount == 1)
                    {
                        BendEvaluator bend = getOrAddBend(eventIdx, virtual_string_idx, evaluation_mode, expression, false);
                        if (bend != null)
                        {
                            // Tells the tracker whether the scheduler wants this event's
                            // evaluation finished on this pass.
                            bool absolutePitchTrack = scheduler.ShouldFinishEvaluation(eventIdx, events[eventIdx], evaluation_mode);
                            // The string's MIDI note minus vMinMidi selects the frequency index
                            // handed to the tracker, so the note must not be below vMinMidi.
                            int currentStringMidi = FretsAndActions.GetMidiOnString(events[eventIdx].FretsAndActions, parent.tuning, virtual_string_idx);
                            bend.EvaluateBend(eventIdx, virtual_string_idx, absolutePitchTrack, evaluation_mode,
                                    parent.vFrequencyMases[currentStringMidi - parent.vMinMidi],
                                    tolerance_first_scalar, tolerance_second_scalar_mistuned,
                                    parent);
                        }
                    }
                    else
                    {
                        // Logged on every pass for each such expression, since nothing marks it as
                        // handled.
                        UnityEngine.Debug.LogWarning($"Unknown expression type {expression.type} (isBend=={ExpressionTypeExtensions.IsBend(expression.type)}) or pitchedStringCount={events[eventIdx].pitchedStringCount} > 1. Not evaluating at all.");
                    }
                }
            }
        }

        /// <summary>
        /// Frees bend slots whose owning event or string no longer qualifies.
        /// </summary>
        private void releaseStaleBends(ScoreState scheduler, EvaluationMode evaluation_mode, IList<EvaluatorEvent> events)
        {
            for (int gIdx=0; gIdx < bends.Count; gIdx++)
            {
                // A negative owner means the slot is free.
                if (bendOwners[gIdx] < 0) continue;
                int ownerEventIdx = (int)bendOwners[gIdx];
 
                // Recovers the string from the tenths: owner 12.3 gives event 12 and round(10 ×
                // 0.3) = 3.
                int targetStringSlot = UnityEngine.Mathf.RoundToInt(10.0f * (bendOwners[gIdx] - ownerEventIdx));

                // An owner beyond the current event list can no longer be valid, so its slot is
                // freed.
                if (events == null || ownerEventIdx >= events.Count)
                {
                    bendOwners[gIdx] = -1;
                }
                else
                {
                    EvaluatorEvent event_ = events[ownerEventIdx];
                    // Freed when the owning event is no longer scheduled in this mode or its
                    // string no longer has a pitch.
                    if (!scheduler.IsScheduled(ownerEventIdx, evaluation_mode) ||
                        !FretsAndActions.StringHasPitch(event_.FretsAndActions, targetStringSlot))
                    {
                        bendOwners[gIdx] = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Frees every slot of the given event on any string; the trackers keep their state until
        /// InitGlobals runs on the next claim.
        /// </summary>
        public void ReleaseBendsOfEvent(int select_from)
        {
            for (int gIdx = 0; gIdx < bendOwners.Count; gIdx++)
            {
                if (bendOwners[gIdx] < 0) continue;
                int ownerEventIdx = (int)bendOwners[gIdx];

                if (ownerEventIdx == select_from)
                {
                    bendOwners[gIdx] = -1;
                }
            }
        }

        public void ReleaseAllBends()
        {
            // Marks every slot free by setting each owner to -1, leaving the trackers in the pool.
            bendOwners.Fill(-1);
        }

        /// <summary>
        /// Returns the bend tracker of the given event and string, claiming a free or new one when needed.
        /// </summary>
        private BendEvaluator getOrAddBend(int select_from, int virtual_string_idx, EvaluationMode evaluation_mode, ExpressionEvaluation expression, bool existingOnly = false)
        {
            if (bends == null)
            {
                return null;
            }

            // The owner key is the event index plus a tenth of the string, e.g. event 12 on string
            // 3 gives 12.3; with six strings the tenths never reach the next event.
            float lookup_val = select_from + 0.1f * virtual_string_idx;
            for (int gIdx = 0; gIdx < bendOwners.Count; gIdx++)
            {
                // Compared as rounded tenths (123 against 123) so float error in 12.3 cannot break
                // the match.
                if (UnityEngine.Mathf.RoundToInt(10.0f*bendOwners[gIdx]) == UnityEngine.Mathf.RoundToInt(10.0f*lookup_val))
                {
                    return bends[gIdx];
                }
            }

            // With existingOnly, only an already owned tracker is returned.
            if (existingOnly)
            {
                return null;
            }

            // Reuses the first free slot and resets its tracker via InitGlobals; in waitForNote
            // the expression is reset too so it starts fresh with the new tracker.
            for (int gIdx = 0; gIdx < bendOwners.Count; gIdx++)
            {
                if (bendOwners[gIdx] < 0)
                {
                    bendOwners[gIdx] = lookup_val;
                    bends[gIdx].InitGlobals();
                    if (evaluation_mode == EvaluationMode.waitForNote && expression != null)
                    {
                        expression.Reset();
                    }
                    return bends[gIdx];
                }
            }

            // When no slot is free, the pool grows by one tracker with the same settings as the
            // preallocated ones.
            var gliss = new BendEvaluator(
                               7, 
                               4,
                               tolerance,
                               EvaluationSettings.singleNoteBendEvalWindow,
                               BendEvaluationMode.performingExercise);

            if (gliss != null)
            {
                bends.Add(gliss);
                bendOwners.Add(lookup_val);
                gliss.InitGlobals();
                if (evaluation_mode == EvaluationMode.waitForNote && expression != null)
                {
                    expression.Reset();
                }
                return gliss;
            }
            return null;
        }

        /// <summary>
        /// Applies only to trackers now in the pool; trackers created later by getOrAddBend start
        /// in performingExercise.
        /// </summary>
        public void SetBendEvaluationMode(BendEvaluationMode mode)
        {
            if (bends != null)
            {
                for (int gIdx = 0; gIdx < bends.Count; gIdx++)
                {
                    bends[gIdx].evaluationMode = mode;
                }
            }
        }

        /// <summary>
        /// Follows the bend on one string of one event (a single note with a bend): claims its
        /// tracker and feeds it the frames that have come.
        /// </summary>
        public void evaluateSingleNoteWithBends(int select_from, int virtual_string_idx, EvaluationMode evaluation_mode,
            ref int updateMarkupTime, WelEvaluator parent)
        {
            EvaluatorEvent event_ = parent.events[select_from];
            ExpressionEvaluation expression = event_.expressions[virtual_string_idx];
            BendEvaluator bend = getOrAddBend(select_from, virtual_string_idx, evaluation_mode, expression, false);
            if (bend == null)
                return;
            // True when the scheduler wants this event's evaluation finished now; passed to the
            // tracker as its finish flag.
            bool finish = parent.scoreState.ShouldFinishEvaluation(select_from, event_, evaluation_mode);
            int currentStringMidi = FretsAndActions.GetMidiOnString(event_.FretsAndActions, parent.tuning, virtual_string_idx);
            bend.EvaluateBend(select_from, virtual_string_idx, finish, evaluation_mode,
                parent.vFrequencyMases[currentStringMidi - parent.vMinMidi],
                tolerance_first_scalar, tolerance_second_scalar_mistuned, parent);
            // A result appears only once the tracker has decided; until then the event's score
            // fields are left untouched.
            var result = expression.GetEvaluationResult();
            if (result.HasValue)
            {
                event_.resultPercent = result.Value.score;
                // Any bend reject reason is reported on the event as unClassified, and reasonCode
                // mirrors it as a byte.
                event_.exEventRejectReason = result.Value.rejectReason == ExpressionRejectReason.none
                    ? ExEventRejectReason.none : ExEventRejectReason.unClassified;
                event_.reasonCode = (byte)event_.exEventRejectReason;
                // Resets the caller's markup timer and frees this event's trackers so they can
                // serve other events.
                updateMarkupTime = 0;
                ReleaseBendsOfEvent(select_from);
            }
        }
    }
}
