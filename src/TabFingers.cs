/*
 * Assigns left-hand finger values to the notes of a beat list in place. ProcessFingers first runs
 * a backward pass over beats holding exactly one fretted note, to give the earliest such note a
 * finger. A forward pass then hands a finger from each fingered single note to the next by fret
 * distance, lets a hammer-on adjust the earlier note, and calls CreateChordFingerings for beats
 * with several notes. CreateChordFingerings tries fixed shapes through TrySpecialCases and
 * otherwise spreads fingers over the frets from lowest to highest. After each beat, open strings
 * are reset to Fingering.Undefined and fretted notes still at zero or below get Fingering.Minimum.
 */
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature;
using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

public static class TabFingers
{
    /// <summary>
    /// Mutates the Note objects inside beats. A finger already set on a single note is returned
    /// unchanged by TryUseAnchor, so the passes mostly fill gaps; a hammer-on can still rewrite the
    /// previous note.
    /// </summary>
    public static void ProcessFingers(List<Beat> beats)
    {
        // Process beats in reverse order.
        // The last note of the song can be used to set an anchor position for the left hand
        var fingeringPosAnchor = new Note();
        // The backward loop writes only to the scratch note fingeringPosAnchor. anchor ends as the
        // lowest-index beat whose single note produced a set fingering.
        Note anchor = null;
        for (int i = beats.Count - 1; i >= 0; i--)
        {
            Beat beat = beats[i];
            var singleNote = GetSingleNote(beat);
            Fingering fingeringAnchor;
            // Example, with unfingered single notes at frets 7, 5, 3 in song order and a starting
            // scratch note without a set finger or slide: fret 3 gets 1, fret 5 gets 1 + (5 - 3) =
            // 3, and fret 7 gets 3 + 2 = 5, clamped to 4. The first note is therefore seeded with
            // 4.
            var fingering = TryUseAnchor(singleNote, fingeringPosAnchor, out fingeringAnchor);
            // Copying the fret and effects makes the next, earlier note measure its distance from
            // this one and follow its slide.
            if (FingeringIsSet(fingering))
            {
                fingeringPosAnchor.FretNumber = singleNote.FretNumber;
                fingeringPosAnchor.Effects = singleNote.Effects;
                fingeringPosAnchor.FingeringLeftHand = fingering;
                anchor = singleNote;
            }
        }

        // Only this earliest note receives the backward result, which gives the forward pass a
        // fingered starting point. Without it, ComputeFingeringFromAnchor gets a null previous
        // note and returns Undefined, so no chain starts unless a note was already fingered.
        if (anchor != null)
        {
            if (!NoteFingeringSet(anchor))
            {
                anchor.FingeringLeftHand = fingeringPosAnchor.FingeringLeftHand;
            }
        }

        // Holds the most recent beat whose single note received a set fingering in this pass, and
        // stays null until one does.
        Beat lastChordBeat = null;
        for (int i = 0; i < beats.Count; i++)
        {
            Beat beat = beats[i];
            // True from the third beat on when the previous beat was that fingered single-note
            // beat. It lets a hammer-on on the previous note compute a replacement finger for it.
            var skipAnchorUpdate = i > 1 && lastChordBeat == beats[i - 1];

            // Beats with fewer than two notes return from this call untouched.
            CreateChordFingerings(beat);            

            var singleNote = GetSingleNote(lastChordBeat);
            var singleNote2 = GetSingleNote(beat);

            Fingering fingeringDst;
            // Example: the previous note is at fret 5 with finger 3 and a hammer-on, and the
            // current note is at fret 8, unfingered. The finger is 3 + 3 = 6, clamped to 4, and
            // the previous note's preferred finger is 4 - 3 = 1. The previous note is rewritten to
            // 1, so the finger gap matches the three-fret gap.
            var fingering = TryUseAnchor(singleNote2, singleNote, out fingeringDst, skipAnchorUpdate);
            if (FingeringIsSet(fingeringDst))
            {
                // fingeringDst only becomes set when a previous note exists, so singleNote is
                // non-null here.
                singleNote.FingeringLeftHand = fingeringDst;
            }
            if (FingeringIsSet(fingering))
            {
                singleNote2.FingeringLeftHand = fingering;
                // Only a beat that just got a set fingering becomes the next source. An
                // open-string or chord beat in between leaves the chain intact, so the next single
                // note measures from the last fingered one.
                lastChordBeat = beat;
            }

            // Runs after the anchoring so that open strings end as Undefined even if earlier steps
            // gave them a finger.
            FixFingeringsOnOpenStrings(beat);
            FixRemaining(beat.Notes);
        }
    }

    /// <summary>
    /// Returns the finger for src measured against dst. A missing or open note gets Unknown, a set
    /// finger on src is returned as is, and anything else goes to ComputeFingeringFromAnchor.
    /// fingeringDst is a replacement for dst and stays Unknown unless dst has a hammer-on and
    /// useDstAnchorNote is true.
    /// </summary>
    private static Fingering TryUseAnchor(Note src, Note dst, out Fingering fingeringDst,
        bool useDstAnchorNote = false)
    {
        fingeringDst = Fingering.Unknown;
        if (src == null)
        {
            return Fingering.Unknown;
        }

        if (src.FretNumber <= 0)
        {
            //Remove fingering from open strings
            return Fingering.Unknown;
        }

        if (NoteFingeringSet(src))
        {
            return src.FingeringLeftHand;
        }

        var finger= ComputeFingeringFromAnchor(dst, src, out fingeringDst, useDstAnchorNote);
        return finger;
    }

    private static void FixFingeringsOnOpenStrings(Beat beat)
    {
        for (int i = 0; i < beat.Notes.Length; i++)
        {
            var note = beat.Notes[i];
            if (note.FretNumber <= 0)
            {
                note.FingeringLeftHand = Fingering.Undefined;
            }
        }
    }

    /// <summary>
    /// Returns null for a null beat, a beat with zero or several notes, or a single open-string
    /// note, so only lone fretted notes take part in anchoring.
    /// </summary>
    private static Note GetSingleNote(Beat beat)
    {
        if (beat != null && beat.Notes.Length == 1 && beat.Notes[0].FretNumber > 0)
        {
            return beat.Notes[0];
        }

        return null;
    }

    private static bool NoteFingeringSet(Note note)
    {
        return FingeringIsSet(note.FingeringLeftHand);
    }

    /// <summary>
    /// Set means strictly above Undefined in the enum's order.
    /// </summary>
    private static bool FingeringIsSet(Fingering f)
    {
        return f > Fingering.Undefined;
    }

    /// <summary>
    /// anchor is the neighbouring reference note; note is the one being fingered.
    /// </summary>
    private static Fingering ComputeFingeringFromAnchor(Note anchor, Note note, out Fingering dstPreferred,
        bool chooseAnchorNote = false)
    {
        dstPreferred = Fingering.Unknown;
        if (note == null || anchor == null)
        {
            return Fingering.Undefined;
        }

        int finger = -1;
        // A slide on the anchor copies its finger unchanged, ignoring both the fret distance and
        // the note's own finger.
        var slide = anchor.Effects != null && anchor.Effects.Slide != 0;
        var hammer = anchor.Effects != null && anchor.Effects.HammerOnPullOff;
        if (slide)
        {
            finger = (int) anchor.FingeringLeftHand;
        }
        else
        {
            // Positive when note sits higher up the neck than anchor.
            int anchorDiffFrets = note.FretNumber - anchor.FretNumber;
            if (NoteFingeringSet(note))
            {
                finger = (int) note.FingeringLeftHand;
            }
            else if (NoteFingeringSet(anchor))
            {
                // Example: anchor finger 2 at fret 5 and the note at fret 7 gives 2 + 2 = 4; a
                // note at fret 9 would give 6, clamped to 4.
                finger = (int) anchor.FingeringLeftHand + anchorDiffFrets;
                finger = Mathf.Clamp(finger, 1, 4);
            }
            else
            {
                finger = 1;
            }

            if (hammer && chooseAnchorNote)
            {
                // Back-computes the anchor's finger from the chosen one, so their difference
                // equals the fret distance within the range 1 to 4.
                int dstPreferredInt = finger - anchorDiffFrets;
                dstPreferredInt = Mathf.Clamp(dstPreferredInt, 1, 4);
                dstPreferred = (Fingering) dstPreferredInt;
            }
        }

        return (Fingering) finger;
    }

    /// <summary>
    /// Fretted notes with a value at zero or below get Minimum; notes that already have a finger
    /// are left alone.
    /// </summary>
    private static void FixRemaining(Note[] notes)
    {
        for (int i = 0; i < notes.Length; i++)
        {
            var note = notes[i];

            if (note.FretNumber > 0 && note.FingeringLeftHand <= 0)
            {
                note.FingeringLeftHand = Fingering.Minimum;
            }
        }
    }

    
    public static void CreateChordFingerings(Beat beat)
    
    {
        // Hardocoding the fingering of chords to make sure it makes sense.
        // This system is poorly constrained and can generally failed to find a solution
        var nNotes = beat.Notes.Length;
        if (nNotes < 2)
        {
            return; //---------------------------------------------------------------
        }

        // Strings must hold one true entry per note, with Notes ordered by ascending string index.
        // write walks Notes in step with the true entries and clears the finger on each open
        // string.
        bool[] writeOut = beat.Strings;
        var write = 0;
        for (int read = 0; read < writeOut.Length; read++)
        {
            if (writeOut[read])
            {
                var note = beat.Notes[write];
                if (note.FretNumber == 0)
                {
                    note.FingeringLeftHand = Fingering.Undefined;
                }

                write++;
            }
        }

        // Any existing finger on a fretted note keeps the whole chord as it is; only the
        // open-string clearing above has been applied by this point.
        var hasSettedFingering = beat.Notes.Any(note => HasSetFingering(note));

        if (hasSettedFingering)
        {
            return; //---------------------------------------------------------------   
        }

        //Find min and max positions
        int minFret = int.MaxValue;
        int maxFret = -1;
        var nFretted = 0;
        // With no fretted notes, minFret stays int.MaxValue and maxFret stays -1, so the fret loop
        // below does not run.
        for (int i = 0; i < nNotes; i++)
        {
            Note prev = beat.Notes[i];
            int fret = prev.FretNumber;
            if (fret > 0)
            {
                if (fret < minFret)
                {
                    minFret = fret;
                }

                if (fret > maxFret)
                {
                    maxFret = fret;
                }

                nFretted++;
            }
        }

        // The pattern is chosen by the count of fretted notes. The first pattern that matches
        // writes the fingers and ends the method.
        bool solutionFound = TrySpecialCases(nFretted, ref beat);
        if (solutionFound)
        {
            return;
        }

        // Frets above anchor_to_index0 advance the finger after every note, while notes on the
        // anchor fret share one finger like a barre.
        int anchor_to_index0 = minFret;

        write = beat.Notes.Length - 1;
        if (nFretted <= 4)
        {
            // If open strings, use it as 0
            bool first0 = true;
            // Scanning from the highest string, leading open strings are skipped. Fretted notes
            // are never below minFret, so the check fires on the first open string reached after a
            // fretted one and lowers the anchor by one. Example: frets 2, 0, 2 on strings 5, 4, 3
            // give an anchor of 1, so strings 5 and 3 take Minimum and the next value instead of
            // sharing one.
            for (int read = writeOut.Length - 1; read >= 0; read--)
            {
                if (!writeOut[read])
                {
                    continue;
                }

                var note = beat.Notes[write];
                write--;
                if ((note.FretNumber == 0) && first0)
                {
                    continue;
                }

                first0 = false;
                if (note.FretNumber < minFret)
                {
                    anchor_to_index0--;
                    break;
                }
            }
        }

        // Iterate over the frets in the chord from left to right and
        // increment current_finger_count whenever a fret higher than the previous one is encountered
        var current_finger_count = Fingering.Minimum;
        // Counts the fretted notes still to assign; the count decides whether an empty fret may
        // skip a finger.
        int nNonFingeredLeft = beat.Notes.Count(note => IsFretted(note));
        // Example, with frets 1, 1, 2 on strings 5, 3, 1 and no open string: at fret 1, strings 5
        // and 3 both get Minimum and the count then steps once; at fret 2, string 1 gets the next
        // value.
        for (int fretI = minFret; fretI <= maxFret; fretI++)
        {
            write = beat.Notes.Length - 1;
            var added = false;
            var anyout = false;
            for (int read = writeOut.Length - 1; read >= 0; read--)
            {
                if (!writeOut[read])
                {
                    continue;
                }

                int fretNr = beat.Notes[write].FretNumber;
                if (fretNr == fretI)
                {
                    anyout = true;
                    beat.Notes[write].FingeringLeftHand = current_finger_count;
                    nNonFingeredLeft--;
                    if (fretI > anchor_to_index0)
                    {
                        current_finger_count++;
                        added = true;
                    }
                }

                write--;
            }

            // After a fret whose notes did not advance the count (the anchor fret), move to the
            // next finger. After an empty fret, skip a finger only while more fingers remain than
            // notes left to place.
            if (!added && anyout || !anyout && ((4 - (int)current_finger_count) > nNonFingeredLeft))
            {
                current_finger_count++;
            }
        }
    }

    /// <summary>
    /// nNotes is the count of fretted notes, and any other count than 2, 3 or 4 returns false.
    /// </summary>
    private static bool TrySpecialCases(int nNotes, ref Beat beat)
    {
        if (nNotes == 2)
        {
            if (TwoMinorFingeringCase(ref beat))
            {
                return true;
            }

            if (TwoRudimentFingeringCase(ref beat))
            {
                return true;
            }

            if (TwoTwelvethFingeringCase(ref beat))
            {
                return true;
            }
        }
        else if (nNotes == 3)
        {
            if (ThreeSpyderFingeringCase(ref beat))
            {
                return true;
            }

            if (ThreeIntervalFingeringCase(ref beat))
            {
                return true;
            }

            if (ThreeStrangeFingering(ref beat))
            {
                return true;
            }
        }
        else if (nNotes == 4)
        {
            if (FourSquareFingeringCase(ref beat))
            {
                return true;
            }
        }

        return false;
    }

    private static bool ThreeStrangeFingering(ref Beat beat)
    {
        //G chord
        int[] string3 = new int[] {-1, -1, -1};
        int[] frets3 = new int[] {-1, -1, -1};
        int[] index3 = new int[] {-1, -1, -1};

        GetStringFretIndex(beat, ref string3, ref frets3, ref index3);

        // Matches strings 5, 1 and 0 all fretted at the same fret.
        bool hasStrings = string3[0] == 5 && string3[1] == 1 && string3[2] == 0;

        bool hasFrets = frets3[0] == frets3[1] && frets3[1] == frets3[2];
        if (hasStrings && hasFrets)
        {
            beat.Notes[index3[0]].FingeringLeftHand = Fingering.MinimumPinky;
            beat.Notes[index3[1]].FingeringLeftHand = Fingering.Middle;
            beat.Notes[index3[2]].FingeringLeftHand = Fingering.MaximumPinky;
            return true;
        }

        return false;
    }

    private static bool ThreeSpyderFingeringCase(ref Beat beat)
    {
        int[] strings = new int[] {-1, -1, -1};
        int[] frets = new int[] {-1, -1, -1};
        int[] index = new int[] {-1, -1, -1};

        GetStringFretIndex(beat, ref strings, ref frets, ref index);

        // Needs three adjacent strings going down in index, with the second and third notes both
        // two frets above the first.
        bool hasStrings = (strings[0] - strings[1] == 1)
                          && (strings[1] - strings[2] == 1);

        bool hasFrets = (frets[1] - frets[0] == 2)
                        && (frets[2] - frets[1] == 0);
        if (hasStrings && hasFrets)
        {
            beat.Notes[index[0]].FingeringLeftHand = Fingering.Minimum;
            beat.Notes[index[1]].FingeringLeftHand = Fingering.Middle;
            beat.Notes[index[2]].FingeringLeftHand = Fingering.MaximumPinky;
            return true;
        }

        return false;
    }

    static bool FourSquareFingeringCase(ref Beat beat)
    {
        int[] string4 = new int[] {-1, -1, -1, -1};
        int[] frets4 = new int[] {-1, -1, -1, -1};
        int[] index4 = new int[] {-1, -1, -1, -1};

        GetStringFretIndex(beat, ref string4, ref frets4, ref index4);

        // Needs four adjacent strings going down in index.
        bool hasStrings = (string4[0] - string4[1] == 1)
                          && (string4[1] - string4[2] == 1)
                          && (string4[2] - string4[3] == 1);

        // Accepts three shapes: the first two frets equal and then up two; the second-to-third
        // step up three and then equal; or any shape whose last step is up one fret.
        bool hasFrets = ((frets4[1] - frets4[0] == 0) && (frets4[2] - frets4[1] == 2)) ||
                        ((frets4[2] - frets4[1] == 3) && (frets4[3] - frets4[2] == 0)) ||
                        ((frets4[3] - frets4[2] == 1));
        if (hasStrings && hasFrets)
        {
            beat.Notes[index4[0]].FingeringLeftHand = Fingering.Minimum;
            beat.Notes[index4[1]].FingeringLeftHand = Fingering.Minimum;

            beat.Notes[index4[2]].FingeringLeftHand = Fingering.Middle;
            beat.Notes[index4[3]].FingeringLeftHand = Fingering.MaximumPinky;
            return true;
        }

        return false;
    }

    private static bool TwoMinorFingeringCase(ref Beat beat)
    {
        int[] string2 = new int[] {-1, -1};
        int[] frets2 = new int[] {-1, -1};
        int[] index2 = new int[] {-1, -1};

        GetStringFretIndex(beat, ref string2, ref frets2, ref index2);


        bool hasStrings = (string2[0] - string2[1] == 1);

        bool hasRudimentMajor = (string2[0] - string2[1] == 2);


        bool hasFrets = (frets2[1] - frets2[0] == 2);

        // Accepts strings one or two apart, with the second note two frets above the first.
        if ((hasRudimentMajor && hasFrets) || (hasStrings && hasFrets))
        {
            beat.Notes[index2[0]].FingeringLeftHand = Fingering.Minimum;
            beat.Notes[index2[1]].FingeringLeftHand = Fingering.MaximumPinky;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Fills slot k with the k-th fretted note met from the highest string downward: its position
    /// in Notes, its string and its fret. Open strings are skipped and unused slots keep -1. The
    /// arrays need room for every fretted note, which holds because callers size them to the count
    /// that TrySpecialCases dispatched on.
    /// </summary>
    private static void GetStringFretIndex(Beat beat, ref int[] string2, ref int[] frets2, ref int[] index2)
    {
        bool[] writeOut = beat.Strings;
        var write = beat.Notes.Length - 1;
        var write2 = 0;
        for (int read = writeOut.Length - 1; read >= 0; read--)
        {
            if (!writeOut[read])
            {
                continue;
            }

            Note note = beat.Notes[write];
            write--;
            if (note.FretNumber == 0)
            {
                continue;
            }

            // write was already decremented, so write + 1 is this note's position in Notes.
            index2[write2] = (write + 1);
            string2[write2] = read;
            frets2[write2] = note.FretNumber;
            write2++;
        }
    }

    private static bool TwoRudimentFingeringCase(ref Beat beat)
    {
        int[] string2 = new int[] {-1, -1};
        int[] frets2 = new int[] {-1, -1};
        int[] index2 = new int[] {-1, -1};

        GetStringFretIndex(beat, ref string2, ref frets2, ref index2);


        // Matches strings 4 and 3, both at fret 2.
        bool hasStrings = (string2[0] == 4 && string2[1] == 3);

        bool hasFrets = (frets2[0] == 2 && frets2[1] == 2);
        if (hasStrings && hasFrets)
        {
            beat.Notes[index2[0]].FingeringLeftHand = Fingering.MinimumPinky;
            beat.Notes[index2[1]].FingeringLeftHand = Fingering.Middle;
            return true;
        }

        return false;
    }

    private static bool TwoTwelvethFingeringCase(ref Beat beat)
    {
        int[] string2 = new int[] {-1, -1};
        int[] frets2 = new int[] {-1, -1};
        int[] index2 = new int[] {-1, -1};

        GetStringFretIndex(beat, ref string2, ref frets2, ref index2);


        // Matches strings 2 and 1 at frets 2 and 3.
        bool hasStrings = (string2[0] == 2 && string2[1] == 1);

        bool hasFrets = (frets2[0] == 2 && frets2[1] == 3);

        if (hasStrings && hasFrets)
        {
            beat.Notes[index2[0]].FingeringLeftHand = Fingering.Minimum;
            beat.Notes[index2[1]].FingeringLeftHand = Fingering.Middle;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the first three notes directly by their StringIndex rather than through Strings. It
    /// requires string indices 0, 1 and 2 with frets f, f + 1 and f, where f is nonzero.
    /// </summary>
    private static bool ThreeIntervalFingeringCase(ref Beat beat)
    {
        // D chord
        bool muted = beat.Notes[0].StringIndex == 0
                     && beat.Notes[1].StringIndex == 1
                     && beat.Notes[2].StringIndex == 2;

        bool start = beat.Notes[0].FretNumber != 0;
        bool upper = beat.Notes[0].FretNumber == beat.Notes[2].FretNumber;
        bool center = beat.Notes[1].FretNumber == (beat.Notes[0].FretNumber + 1);

        if (muted && start && upper && center)
        {
            beat.Notes[0].FingeringLeftHand = Fingering.MinimumPinky;
            beat.Notes[1].FingeringLeftHand = Fingering.Middle;
            beat.Notes[2].FingeringLeftHand = Fingering.Minimum;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Differs from NoteFingeringSet: open-string notes never count, and any value other than
    /// Unknown and Undefined does.
    /// </summary>
    private static bool HasSetFingering(Note note)
    {
        return note.FingeringLeftHand != Fingering.Unknown &&
               note.FingeringLeftHand != Fingering.Undefined && note.FretNumber > 0;
    }

    private static bool IsFretted(Note note)
    {
        return note.FretNumber > 0;
    }
}
