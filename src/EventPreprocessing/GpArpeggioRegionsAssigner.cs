/*
 * Runs each Guitar Pro beat through the default preprocessing chain while tracking at most one
 * open arpeggio region and one open strumming region, each a ChordRegionEvent built from the beat
 * whose annotation opens it. A region object is yielded when it opens, yielded again as data-only
 * for each later beat while it stays open, and yielded a last time on an end annotation or in
 * Flush. While an arpeggio region is open, every beat's expressions are appended to it. A
 * strumming region is dropped once a processed event's frets differ from it. processedEvents
 * carries one beat's chain output into the next call, where whammy and vibrato effects are applied
 * to region events found in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Drasaren.WelEvaluator;
using static GuitarProFileTool;

namespace EventPreprocessing
{
    /// <summary>
    /// Transforms the flow of GPEvent events, and transforms those events that are within a start-End arpeggio/gpStrumming annotations to arpeggio/gpStrumming exercise events -
    /// which need special evaluation.
    /// </summary>
    internal class GpArpeggioRegionsAssigner : GenericBufferingPreprocessor<GpBeatEvent>
    {
        /// <summary>
        /// In the case where there are no explicit start/end arpeggio/strumming annotations, but there are chords and the option to
        /// automatically recognize a arpeggio region with all chords is set, the beginning and end of the piece will be used as an arpeggio/strumming region.
        /// </summary>
        private readonly bool autoChordRegions;

        /// <summary>
        /// Holds the chain output of the most recent beat that had notes. It is read at the start
        /// of the next call before being cleared, so a beat's effects act on region events among
        /// that earlier output.
        /// </summary>
        private readonly List<ExerciseEventBase> processedEvents = new List<ExerciseEventBase>();

        /// <summary>
        /// Null when no region is open. Both can be open at once; then the arpeggio region receives
        /// the data-only emissions and the expressions, and the strumming fret check is skipped.
        /// </summary>
        private ChordRegionEvent arpeggioRegion;
        private ChordRegionEvent strummingRegion;

        public GpArpeggioRegionsAssigner(bool autoChordRegions = false)
        {
            this.autoChordRegions = autoChordRegions;
        }

        public override IEnumerable<ExerciseEventBase> Process(GpBeatEvent beatEvent)
        {
            // End handling runs before the beat is processed, so the beat carrying the end
            // annotation is not inside the region. Any end type other than Strumming closes the
            // arpeggio region, whichever arpeggio variant opened it.
            if (strummingRegion != null && beatEvent.RegionEnd == ExerciseEventType.Strumming)
            {
                yield return strummingRegion;
                strummingRegion = null;
            }
            else if (arpeggioRegion != null && beatEvent.RegionEnd.HasValue && beatEvent.RegionEnd != ExerciseEventType.Strumming)
            {
                yield return arpeggioRegion;
                arpeggioRegion = null;
            }

            // A whammy bar counts as a pitch bend whatever the vibrato value is. A bend widens the
            // region's time and fills its undefined frets, fingers and actions from this beat.
            // Vibrato only ORs in a flag, so Weak and Strong can both end up set.
            if (beatEvent.GpBeat.WhammyOrVibratoOrPickstrokeExists)
            {
                foreach (var evalEvent in processedEvents)
                    if (evalEvent is ChordRegionEvent regionEvent)
                        switch (beatEvent.GpBeat.WhammyBarExtended ? BeatPitchEffect.PitchBend : beatEvent.GpBeat.Vibrato)
                        {
                            case BeatPitchEffect.PitchBend:
                                MergeInto(regionEvent, beatEvent);
                                break;
                            case BeatPitchEffect.WeakVibrato:
                                regionEvent.VibratoLevels |= VibratoLevelForEvents.Weak;
                                break;
                            case BeatPitchEffect.StrongVibrato:
                                regionEvent.VibratoLevels |= VibratoLevelForEvents.Strong;
                                break;
                        }
            }

            if (beatEvent.RegionStart.HasValue)
            {
                // A hammer-on or pull-off tie on the first beat of a measure cannot open a region.
                // When EventIndexInMeasure is null, the comparison with 0 is false and nothing is
                // thrown.
                if (beatEvent.Ties.Any(IsHammerOrPull) && beatEvent.EventIndexInMeasure == 0)
                    throw new InvalidOperationException("Leading ties are not supported by the current arpeggio pattern parser");

                switch (beatEvent.RegionStart)
                {
                    case ExerciseEventType.Arpeggio:
                    case ExerciseEventType.ClearArpeggio:
                    case ExerciseEventType.ArpeggioWithDiagram:
                        arpeggioRegion = new ChordRegionEvent(beatEvent, beatEvent.RegionStart.Value);
                        yield return arpeggioRegion;
                        break;
                    case ExerciseEventType.Strumming:
                        strummingRegion = new ChordRegionEvent(beatEvent, beatEvent.RegionStart.Value);
                        yield return strummingRegion;
                        break;
                    default:
                        throw new ArgumentException($"Unsupported arpeggio region type encountered: {beatEvent.RegionStart.Value}");
                }
                // After this, a repeat pass over the same beat object would not open the region
                // again.
                beatEvent.RegionStart = null;
            }
            else if (arpeggioRegion != null)
            {
                // Later beats re-yield the same object with eventsAreDataOnly set, so consumers
                // see one region instance throughout. An open arpeggio region takes precedence
                // over a strumming one here.
                arpeggioRegion.eventsAreDataOnly = true;
                yield return arpeggioRegion;
            }
            else if (strummingRegion != null)
            {
                strummingRegion.eventsAreDataOnly = true;
                yield return strummingRegion;
            }

            // Inside a region, a rest or empty beat loses its expressions, actions, fingers and
            // frets. As a result, the entry added to ContainedEventExpressions just below is null
            // for such a beat.
            if ((arpeggioRegion != null || strummingRegion != null) && !beatEvent.HasNotes)
            {
                beatEvent.expressions = null;
                beatEvent.actions = null;
                beatEvent.fingers = beatEvent.frets = null;
            }

            if (!beatEvent.HasNotes)
            {
                if (arpeggioRegion != null)
                    arpeggioRegion.ContainedEventExpressions.Add(beatEvent.expressions);
                yield break;
            }

            // Only beats with notes reach the default chain. Each output is recorded so that the
            // next call's effect handling can inspect it.
            processedEvents.Clear();
            foreach (var evalEvent in EventPreprocessor.DefaultChain.Process(beatEvent))
            {
                // An arpeggio region collects one expression array per chain output, and that
                // array may be null. A strumming region is abandoned without a final emission on
                // the first output whose pitched strings or frets differ from it. For example,
                // region fret 3 and output fret 5 on one string set strummingRegion to null.
                if (arpeggioRegion != null)
                    arpeggioRegion.ContainedEventExpressions.Add(evalEvent.expressions);
                else if (strummingRegion != null && !HasSameFrets(strummingRegion, evalEvent))
                    strummingRegion = null;

                processedEvents.Add(evalEvent);
            }

            // Region emissions made earlier in this call come before the beat's own events in the
            // output.
            foreach (ExerciseEventBase evalEvent in processedEvents)
                yield return evalEvent;
        }

        /// <summary>
        /// Emits regions still open at the end of input, the arpeggio region before the strumming
        /// region.
        /// </summary>
        public override IEnumerable<ExerciseEventBase> Flush()
        {
            if (arpeggioRegion != null) // Might happen with missing end annotation
            {
                yield return arpeggioRegion;
                arpeggioRegion = null;
            }
            if (strummingRegion != null) // Might happen with missing end annotation
            {
                yield return strummingRegion;
                strummingRegion = null;
            }
        }

        /// <summary>
        /// Whether the beat is the first event of its measure and is not reached through a hammer-on or pull-off.
        /// </summary>
        private static bool IsMeasureStartWithoutHammerOrPull(GpBeatEvent beatEvent)
        {
            // The check needs the beat's position in its measure, so beats built without one are
            // rejected.
            if (!beatEvent.EventIndexInMeasure.HasValue)
                throw new InvalidOperationException("ChordRegionPreprocessor: Can't use auto strumming regions without EventIndexInMeasure");

            return beatEvent.EventIndexInMeasure == 0 && !beatEvent.Ties.Any(IsHammerOrPull);
        }

        /// <summary>
        /// Widens the region's time to cover the merged event. Only slots the region leaves
        /// undefined (-1, or ActionType.Invalid for actions) are filled, so values already on the
        /// region are kept.
        /// </summary>
        private static void MergeInto(ChordRegionEvent regionEvent, ExerciseEventBase evalEvent)
        {
            regionEvent.time = regionEvent.time.Union(evalEvent.time, false);
            MergeDefined<sbyte>(regionEvent.frets, evalEvent.frets, -1);
            MergeDefined<sbyte>(regionEvent.fingers, evalEvent.fingers, -1);
            MergeDefined(regionEvent.actions, evalEvent.actions, ActionType.Invalid);
        }

        private static bool HasSameFrets(ChordRegionEvent regionEvent, [CanBeNull] ExerciseEventBase evalEvent)
        {
            // A missing event never matches, which makes the caller drop its strumming region.
            if (evalEvent == null)
                return false;

            for (var stringIndex = 0; stringIndex < regionEvent.StringCount; stringIndex++)
            {
                var regionHasPitch = regionEvent.StringHasPitch(stringIndex);
                var eventHasPitch = evalEvent.StringHasPitch(stringIndex);
                // The two events must agree on which strings have a pitch. Frets are compared only
                // where both strings have one.
                if (regionHasPitch != eventHasPitch || regionHasPitch && eventHasPitch && regionEvent.frets[stringIndex] != evalEvent.frets[stringIndex])
                    return false;
            }

            return true;
        }

        private static void MergeDefined<T>(T[] target, T[] source, T undefinedValue)
        {
            // For example, target [-1, 2] and source [5, 7] with undefined value -1 give [5, 2].
            // The loop runs over target's length and reads source at the same indexes.
            var comparer = EqualityComparer<T>.Default;
            for (int index = 0; index < target.Length; index++)
                if (comparer.Equals(target[index], undefinedValue) && !comparer.Equals(source[index], undefinedValue))
                    target[index] = source[index];
        }

        private static bool IsHammerOrPull(Tie tie) => tie == Tie.HammerOrPull;
    }
}
