/*
 * Static helpers that choose stem directions and MusicXML beam values for a run of notes, and
 * compute stem lengths in staff steps for drawing. GenerateBeamsAndStems groups simultaneous notes
 * and sets a stem direction per group. It then finds beamable runs with GetConnectedRanges, fills
 * every beam level through AssociateAllBeams and Associate, and sets one stem direction across
 * each run. CalculateStemHeightSteps later reads those stems and the level-1 begin/end beams. It
 * gives each group a stem height, then stretches the stems inside a beamed run so their tips line
 * up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicXMLUtils.Structure;

namespace MusicScore
{
    public static class BeamAndStemHelpers
    {
        /// <summary>
        /// Default stem length in steps from the notehead. It is also the distance from the center
        /// line beyond which a note forces a redrawn stem.
        /// </summary>
        public static readonly int DefaultStemHeightSteps = 7;
        public static readonly int StepCountFromStaffCenterLineToLastLine = 5;

        /// <summary>
        /// Returns half-open index ranges of groups joined by a level-1 beam. A range opens at a
        /// group containing a Begin and closes at the next group containing an End.
        /// </summary>
        static List<IntRange> FindBeamGroups(List<List<Note>> simultaneousNotesList)
        {
            List<IntRange> intRanges = new List<IntRange>();
            int? valSta = null;
            int? valEnd = null;
            for (int i = 0; i < simultaneousNotesList.Count; i++)
            {
                bool foundBegin = false;
                bool foundEnd = false;
                List<Note> simultaneousNotes = simultaneousNotesList[i];

                for (int j = 0; j < simultaneousNotes.Count; j++)
                {
                    Note note = simultaneousNotes[j];

                    // Only beam number 1, the primary beam, is read, so ranges follow the
                    // outermost beam.
                    bool exists = note.DoesContainBeamType(1, BeamValue.Begin);
                    if (exists)
                    {
                        foundBegin = true;
                    }

                    exists = note.DoesContainBeamType(1, BeamValue.End);
                    if (exists)
                    {
                        foundEnd = true;
                    }
                }

                if (foundBegin)
                {
                    // A second Begin before any End moves the start forward to the later group.
                    valSta = i;
                }

                if (foundEnd)
                {
                    valEnd = i;
                    // A group holding both Begin and End sets start and end to the same index, so
                    // no range is added and the state resets.
                    addIntRange(intRanges, ref valSta, ref valEnd);
                }
            }

            return intRanges;
        }

        static void addIntRange(List<IntRange> intRanges, ref int? valSta, ref int? valEnd)
        {
            // Single-group ranges and an End with no pending Begin are dropped, but both values
            // are still cleared.
            if (valSta.HasValue && valEnd.HasValue && !valSta.Value.Equals(valEnd.Value))
            {
                // End is exclusive: a Begin at 2 and an End at 4 give the range 2..5.
                IntRange intRange = new IntRange(valSta.Value, valEnd.Value + 1);
                intRanges.Add(intRange);
            }

            valSta = null;
            valEnd = null;
        }

        public static bool DoNotesNeedRedrawnStems(List<Note> simultaneousNotes, out int minPitchStep, out int maxPitchStep)
        {
            // Sentinels that any real pitch step replaces. If no note has a pitch, they come back
            // unchanged as min 120 and max -120.
            maxPitchStep = -120;
            minPitchStep = 120;
            bool needsToDrawStems = false;
            // A chord, meaning more than one pitched note sounding together, needs a stem drawn
            // across its span.
            if (simultaneousNotes.Count(x => x.NotePitch != null) > 1)
            {
                needsToDrawStems = true;
            }

            for (int j = 0; j < simultaneousNotes.Count; j++)
            {
                Note note = simultaneousNotes[j];
                int? pitchStepsFromStaffCenterLine = note.GetPitchStepsFromStaffCenterLine();

                if (pitchStepsFromStaffCenterLine != null)
                {
                    int pitchStep = pitchStepsFromStaffCenterLine.Value;
                    if (pitchStep > maxPitchStep)
                    {
                        maxPitchStep = pitchStep;
                    }

                    if (pitchStep < minPitchStep)
                    {
                        minPitchStep = pitchStep;
                    }

                    if (note.Beams != null)
                    {
                        needsToDrawStems = true;
                    }

                    // A note more than 7 steps from the center line needs a stem longer than the
                    // default.
                    if (Math.Abs(pitchStep) > DefaultStemHeightSteps)
                    {
                        needsToDrawStems = true;
                    }

                    // The decision depends on order: a whole-or-longer note clears the flag, and a
                    // later pitched note in the list can set it again.
                    if (IsGraphicDurationLongerOrEqualToWholeNote(note))
                    {
                        needsToDrawStems = false; //stem is not needed for such long durations
                    }
                }
            }
            return needsToDrawStems;
        }

        public static bool IsGraphicDurationLongerOrEqualToWholeNote(Note note)
        {
            // Strictly longer than a half note means whole notes and longer.
            return note.GraphicDuration.Type.IsLongerThan(NoteTypeValue.Half);
        }

        static int CalculateStemHeightForPlacement(int minPitchStep, int maxPitchStep, bool drawStemUp)
        {
            int topDistance = maxPitchStep - minPitchStep; //spacing between pitch extremes
            int stemGap = FindNecessaryAdjustmentForStem(minPitchStep, maxPitchStep, drawStemUp);

            // For example, steps -2 to 3 with the stem up give 5 + 7 + 0 = 12.
            return topDistance + DefaultStemHeightSteps + stemGap;
        }

        static int FindNecessaryAdjustmentForStem(int bestMinPitch, int bestMaxPitch, bool drawStemUp)
        {
            int stemGap = 0; //initial guess, we probably don't need to calculate new stem length, adds a margin
            // Extra length lets a stem on a far note reach the center line. A lone note at -10
            // with the stem up gets a gap of 3 and a height of 10, so the stem ends at step 0.
            if (bestMaxPitch < -DefaultStemHeightSteps && drawStemUp) //lower border and stem pointed up
            {
                stemGap = -DefaultStemHeightSteps - bestMaxPitch;
            }
            else if (bestMinPitch > DefaultStemHeightSteps && !drawStemUp) // pointed down
            {
                // With the stem down, a lone note at 10 gets a gap of 3, for a height of 10.
                stemGap = bestMinPitch - DefaultStemHeightSteps;
            }

            return stemGap;
        }

        /// <summary>
        /// Returns one height per group, in the same order. A value of 0 means no stem.
        /// </summary>
        public static List<float> CalculateStemHeightSteps(List<List<Note>> groups_notesToDraw)
        {
            List<float> finalStems = new List<float>();
            // maxPitches collects each group's lowest step and minPitches its highest, and the
            // loops below read them that way.
            List<int> maxPitches = new List<int>();
            List<int> minPitches = new List<int>();

            //calculate aprox height ignoring beaming complexities
            foreach (List<Note> notesGroup in groups_notesToDraw)
            {
                Note commonNote = GetPitchedJointNoteForGroup(notesGroup);
                int maxPitch = -120;
                int minPitch = 120;
                bool needsToDrawStems = DoNotesNeedRedrawnStems(notesGroup, out minPitch, out maxPitch);

                if (needsToDrawStems && commonNote != null)
                {
                    // Only an explicit Up counts as up; a missing stem is treated as down.
                    bool drawStemUp = commonNote.NoteStem != null && commonNote.NoteStem.Value == StemValue.Up;
                    int stemHeightForPlacement = CalculateStemHeightForPlacement(minPitch, maxPitch, drawStemUp);

                    finalStems.Add(stemHeightForPlacement);
                    maxPitches.Add(minPitch);
                    minPitches.Add(maxPitch);
                }
                else
                {
                    // The pitch lists still get an entry, so indexes stay aligned with groups.
                    // Unpitched groups store the 120/-120 sentinels, which never win the extreme
                    // comparisons below.
                    finalStems.Add(0);
                    maxPitches.Add(minPitch);
                    minPitches.Add(maxPitch);
                }
            }

            //calculate beam offsets vs best stem height
            List<IntRange> intRanges = FindBeamGroups(groups_notesToDraw);
            foreach (IntRange intRange in intRanges)
            {

                //find the extremes for the beamed group
                int extremeMinPitch = maxPitches[intRange.Start];
                // The two loops below find the lowest and highest steps across the whole beamed
                // range.
                int extremeMaxPitch = minPitches[intRange.Start];
                for (int step = intRange.Start; step < intRange.End; step++)
                {
                    if (maxPitches[step] < extremeMinPitch)
                    {
                        extremeMinPitch = maxPitches[step];
                    }

                    if (minPitches[step] > extremeMaxPitch)
                    {
                        extremeMaxPitch = minPitches[step];
                    }
                }

                //at each individual group, calculate step-adjustment for the beam
                for (int step = intRange.Start; step < intRange.End; step++)
                {
                    // Groups inside a beam are recomputed even if their stem was 0 above, as long
                    // as they have a pitched non-chord note.
                    Note commonNote = GetPitchedJointNoteForGroup(groups_notesToDraw[step]);
                    if (commonNote == null)
                    {
                        continue;
                    }

                    bool drawStemUp = commonNote.NoteStem != null && commonNote.NoteStem.Value == StemValue.Up;
                    // Each stem spans from its own far end to the range's extreme, so tips align.
                    // Example with the stem up, lowest steps -3 and 1: heights are 4 + 7 = 11 and
                    // 0 + 7 = 7, and both end at step 8.
                    if (drawStemUp)
                    {
                        finalStems[step] = CalculateStemHeightForPlacement(maxPitches[step], extremeMaxPitch, drawStemUp);
                    }
                    else
                    {
                        finalStems[step] = CalculateStemHeightForPlacement(extremeMinPitch, minPitches[step], drawStemUp);
                    }
                }
            }

            return finalStems;
        }

        /// <summary>
        /// Searches backward from lastIndex inclusive and returns null if no earlier group has a
        /// pitch. lastIndex must be below the list count, or the indexer throws.
        /// </summary>
        public static int? FindPreviousNoteGroupWithPitches(List<List<Note>> groupedNotes, int lastIndex)
        {
            while (lastIndex >= 0)
            {
                bool any = groupedNotes[lastIndex].Any(x => x.NotePitch != null);

                if (any)
                {
                    return lastIndex;
                }

                lastIndex--;
            }

            return null;
        }

        public static Note GetPitchedJointNoteForGroup(IEnumerable<Note> simultaneousNote)
        {
            // Chord == false picks the note that owns the chord's stem, not a note stacked onto
            // it.
            return simultaneousNote.FirstOrDefault(x => x.NotePitch != null && x.Chord == false);
        }

        public static int GetMaxTicksPerBeamGroup(int beatType, ITimeSignature timeSignature)
        {
            int beatTypeForBeamGrouping = beatType;
            // For x/8 meters whose numerator divides by 3, the grouping width grows by half in
            // integer arithmetic: 4 becomes 6, and 1 stays 1.
            if (timeSignature.Denominator == 8 && timeSignature.Numerator % 3 == 0) //6/8 8/8 9/8 12/8
            {
                beatTypeForBeamGrouping = beatType * 3 / 2;
            }

            return beatTypeForBeamGrouping;
        }

        public static void GenerateBeamsAndStems(this IEnumerable<MusicXMLUtils.Structure.Note> notesForCreatingBeams, int ticksPerBeamGrouping, Pitch middleStaffPitch)
        {
            /*Beam/Stem Rules:
             - Beams always match the direction of the stem
             - There cannot be two beams with the same value (level)
             - Cannot start a Continue beam (except within a beam begin/end)
             */

            List<List<MusicXMLUtils.Structure.Note>> beamableGroups = notesForCreatingBeams.GroupSimultaneous().ToList();
            // First pass: each pitched group gets its own stem direction, pointing away from the
            // side of the center line where its pitches lie.
            for (int i = 0; i < beamableGroups.Count; i++)
            {
                List<MusicXMLUtils.Structure.Note> notes = beamableGroups[i];
                List<Pitch> pitchedNotes = notes.Select(a => a.Pitch()).Where(b => b != null).ToList();
                if (!pitchedNotes.Any())
                {
                    continue;
                }
                bool pitchUp = pitchedNotes.ArePitchesAboveStaffCenterLine(middleStaffPitch);
                StemValue stemValue = pitchUp ? StemValue.Down : StemValue.Up;
                notes.Where(n => n.Type.Value.MayHaveStem()).SetStemValue(stemValue);
            }

            // Ranges hold at least two groups, since GetConnectedRanges drops single-group runs.
            List<IntRange> beamRanges = GetConnectedRanges(beamableGroups, ticksPerBeamGrouping);

            foreach (IntRange intRange in beamRanges)
            {
                // Beams must exist on the notes before the stem pass. Every note in the run then
                // takes one direction, overriding the per-group choice above.
                AssociateAllBeams(beamableGroups, intRange);

                //Stems needs to happen _after_ the beams rules are created
                List<MusicXMLUtils.Structure.Note> notesInRange = beamableGroups.GetRange(intRange.Start, intRange.Count).SelectMany(a => a).ToList();
                List<Pitch> pitchInRange = notesInRange.Select(a => a.Pitch()).Where(b => b != null).ToList();
                StemValue stemValue = (pitchInRange.ArePitchesAboveStaffCenterLine(middleStaffPitch)) ? StemValue.Down : StemValue.Up;
                notesInRange.Where(n => n.Type.Value.MayHaveStem()).SetStemValue(stemValue);
            }
        }

        static List<IntRange> GetConnectedRanges(List<List<MusicXMLUtils.Structure.Note>> beamableGroups, int ticksPerBeamGrouping)
        {
            List<IntRange> intRanges = new List<IntRange>();
            int? startIndex = null;
            int? endIndex = null;

            bool breakALine = false;

            int tickAccumulator = 0;
            // Closes the current run, adds it if it spans two or more groups, and resets the
            // indexes.
            Action Dispach = () =>
            {
                if (startIndex != null && endIndex != null && startIndex.Value != endIndex.Value)
                {
                    intRanges.Add(new IntRange(startIndex.Value, endIndex.Value + 1));
                }
                startIndex = null;
                endIndex = null;
            };
            
            for (int i = 0; i < beamableGroups.Count; i++)
            {
                MusicXMLUtils.Structure.Note note = beamableGroups[i].FirstOrDefault(x => x.Pitch() != null || x.Unpitched() != null);
                bool mayBeBeamed = note != null && note.Type.Value.MayHaveBeam();
                // The break is applied one group late, so the group that crosses a grouping
                // boundary still ends the current run and the next group starts a new one.
                if (breakALine)
                {
                    Dispach();
                    breakALine = false;
                }
                
                //Try to form a group sequence
                if (mayBeBeamed)
                {
                    if (startIndex == null)
                    {
                        startIndex = i;
                    }

                    endIndex = i;
                }
                else
                {
                    // A rest or a note type that cannot carry a beam ends the run.
                    Dispach();
                }

                // The duration comes from the first note of the group. ticksPerBeamGrouping must
                // be nonzero, since it divides the tick count.
                int chordLength = beamableGroups[i].First().Duration();
                int idxPrevious = tickAccumulator / ticksPerBeamGrouping;
                int idxCurrent = (tickAccumulator + chordLength) / ticksPerBeamGrouping;
                // Example with a width of 6 and durations of 2 each: the third group moves the
                // tick count from 4 to 6, crossing into boundary 1, so groups 0–2 form a run.
                if (idxCurrent > idxPrevious)
                {
                    breakALine = true;
                }

                tickAccumulator += chordLength;
            }
            // Flushes a run still open at the end of the list.
            Dispach();

            return intRanges;
        }

        static void AssociateAllBeams(List<List<MusicXMLUtils.Structure.Note>> beamableGroups, IntRange beamRange)
        {
            // First pass creates beam slots on every group, because the second pass reads the
            // neighbours' beam counts.
            beamRange.ForEachInRange(i =>
            {
                MusicXMLUtils.Structure.Note note = beamableGroups[i].FirstOrDefault();
                note.CreateBeams(note.Type.Value.ExpectedBeamsCount());
            });

            beamRange.ForEachInRange(i =>
            {
                MusicXMLUtils.Structure.Note note = beamableGroups[i].FirstOrDefault();

                MusicXMLUtils.Structure.Note prior = null;
                // Neighbours outside the range are ignored, so the ends of a range receive Begin,
                // End or hooks.
                if (i - 1 >= beamRange.Start)
                {
                    prior = beamableGroups[i - 1].FirstOrDefault();
                }

                MusicXMLUtils.Structure.Note post = null;
                if (i + 1 < beamRange.End)
                {
                    post = beamableGroups[i + 1].FirstOrDefault();
                }

                // One value per beam level the note carries. Each level is decided from the
                // neighbours' beam counts at that level.
                for (int j = 0; j < note.Beam.Length; j++)
                {
                    Associate(prior?.Beam, note.Beam, post?.Beam, j);
                }
            });
        }

        static void Associate(IList<Beam> beams_left, IList<Beam> beams_me, IList<Beam> beams_right, int beamLeveL)
        {
            BeamValue? value = null;
            if (beams_left != null && beams_right != null)
            {
                //is it (Continue) or end/begin
                bool wasContinued = beamLeveL < beams_left.Count;
                bool continues = beamLeveL < beams_right.Count;
                if (wasContinued && continues) //beams then beam
                {
                    value = BeamValue.Continue;
                }
                else if (wasContinued) //beams then after
                {
                    value = BeamValue.End;
                }
                else if (continues) //after then beam
                {
                    value = BeamValue.Begin;
                }
                else
                {
                    // When neither neighbour has this level, the hook points toward the neighbour
                    // with more beams. Example: at level 2 with the left count 1 and the right
                    // count 2, the values are 1 and 0, giving ForwardHook. Ties give BackwardHook.
                    int leftBeamHooked = beamLeveL - beams_left.Count;
                    int rightBeamHooked = beamLeveL - beams_right.Count;

                    if (leftBeamHooked <= rightBeamHooked)
                    {
                        value = BeamValue.BackwardHook;
                    }
                    else
                    {
                        value = BeamValue.ForwardHook;
                    }
                }
            }
            else if (beams_right != null)
            {
                // A first note with no left neighbour begins the beam, or hooks forward if the
                // right neighbour lacks this level.
                value = (beamLeveL < beams_right.Count) ? BeamValue.Begin : BeamValue.ForwardHook;
            }
            else if (beams_left != null)
            {
                value = (beamLeveL < beams_left.Count) ? BeamValue.End : BeamValue.BackwardHook;
            }

            if (value != null)
            {
                beams_me[beamLeveL].Value = value.Value;
            }
            else
            {
                // Reached only when a note has neither neighbour. Ranges from GetConnectedRanges
                // hold two or more groups, so every note in them has at least one neighbour.
                throw new ArgumentException("No beams to connect in surrounding notes");
            }
        }
    }
}
