using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;


namespace EventPreprocessing
{
    /// <summary>
    /// Preprocessing step that assigns left hand fingerings to the events of fretted instruments.
    /// <para/>
    /// Chords get their fingerings from the tablature fingering generator. A single fretted note that follows
    /// another single fretted note gets the previous finger shifted by the fret distance, clamped to 1..4.
    /// </summary>
    internal class LimitChordsToFourFingersTransform : GenericCommandPreprocessor<StandardHarmonyMusicScoreExerciseEvent>
    {
        private readonly bool _isFrettedInstrument;
        private StandardHarmonyMusicScoreExerciseEvent _lastEvt;

        public LimitChordsToFourFingersTransform(bool isFrettedInstrument)
        {
            _isFrettedInstrument = isFrettedInstrument;
        }

        public override ExerciseEventBase ProcessOne(StandardHarmonyMusicScoreExerciseEvent anEvt)
        {
            if (_isFrettedInstrument)
            {
                // Two or more pitched strings go to the chord fingering generator; everything else
                // takes the single-note path.
                if (FretsAndActions.GetPitchedStringCount(anEvt) > 1)
                {
                    ConvertChordIntoSingleVoice(anEvt);
                }
                else
                {
                    int activeStringCnt = LimitFingerCount(anEvt, _lastEvt);

                    // Only a single fretted note becomes the reference for the next note; chords
                    // and open or empty events keep the previous reference.
                    if (activeStringCnt == 1)
                    {
                        _lastEvt = anEvt;
                    }
                }
            }
            return anEvt;
        }

        /// <summary>
        /// Sets the fingers of inactive and open strings, derives the finger of a single fretted note from the
        /// previous single fretted note and makes sure every fretted string has a finger.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="prevEvt"></param>
        /// <returns>The number of fretted strings.</returns>
        internal static int LimitFingerCount(ExerciseEventBase evt, ExerciseEventBase prevEvt)
        {
            // Retrieve activated strings, frets and fingers
            int stringCnt = 0;
            int fret = -1;
            int stringNo = -1;
            int newFinger = -1;

            // Negative frets get finger -1 and open strings finger 0; for fretted strings the fret
            // and string of the last one seen are kept, which is the only one when the count is 1.
            for (int thisStringNo = 0; thisStringNo < evt.frets.Length; thisStringNo++)
            {
                if (evt.frets[thisStringNo] < 0)
                {
                    evt.fingers[thisStringNo] = -1;
                }
                else if (evt.frets[thisStringNo] == 0)
                {
                    evt.fingers[thisStringNo] = 0;
                }
                else
                {
                    fret = evt.frets[thisStringNo];
                    stringNo = thisStringNo;
                    stringCnt++;
                }
            }

            if (prevEvt != null)
            {
                // Count the fretted strings of the previous event
                int prevStringCnt = 0;
                int prevFinger = -1;
                int prevFret = -1;
                for (int thisStringNo = 0; thisStringNo < prevEvt.frets.Length; thisStringNo++)
                {
                    // Only frets above zero count, so open strings in the previous event do not
                    // block the shift.
                    if (prevEvt.frets[thisStringNo] > 0)
                    {
                        prevStringCnt++;
                        prevFinger = prevEvt.fingers[thisStringNo];
                        prevFret = prevEvt.frets[thisStringNo];
                    }
                }

                if (prevStringCnt == 1 && stringCnt == 1)
                {
                    // The difference between the new fret position and the fret of the previous note
                    int diffFret = fret - prevFret;
                    // The finger moves by the fret distance, e.g. finger 2 on fret 5 followed by
                    // fret 7 gives 4, and fret 3 gives 0, clamped to 1.
                    newFinger = prevFinger + diffFret;
                    // Clamp to valid finger values
                    newFinger = Mathf.Clamp(newFinger, 1, 4);
                }
            }

            // Without a usable previous note the existing finger is kept unless the final pass
            // below replaces it.
            if (newFinger != -1)
            {
                evt.fingers[stringNo] = (sbyte) newFinger;
            }

            for (int thisStringNo = 0; thisStringNo < evt.frets.Length; thisStringNo++)
            {
                // Any fretted string still without a positive finger falls back to finger 1, so no
                // fretted string ends up fingerless.
                if (evt.frets[thisStringNo] > 0 && evt.fingers[thisStringNo] <= 0)
                {
                    evt.fingers[thisStringNo] = 1;
                }
            }

            return stringCnt;
        }

        internal static void ConvertChordIntoSingleVoice(ExerciseEventBase anEvt)
        {
            Beat beat = new Beat();

            int noteCnt = 0;
            // Every fret other than -1 becomes a note, open strings included, so the generator
            // sees the full chord shape.
            for (int s = 0; s < anEvt.frets.Length; s++)
            {
                if (anEvt.frets[s] != -1)
                {
                    noteCnt++;
                    beat.Strings[s] = true;
                }
            }
            beat.Notes = new Note[noteCnt];

            int beatNoteIdx = 0;
            for (int s = 0; s < anEvt.frets.Length; s++)
            {
                if (anEvt.frets[s] != -1)
                {
                    beat.Notes[beatNoteIdx] = new Note();
                    beat.Notes[beatNoteIdx].FretNumber = anEvt.frets[s];
                    beat.Notes[beatNoteIdx++].StringIndex = s;
                }
            }

            // The generator fills FingeringLeftHand on each note; the second walk matches notes to
            // strings by visiting them in the same order as the first.
            TabFingers.CreateChordFingerings(beat);
            beatNoteIdx = 0;
            for (int s = 0; s < anEvt.frets.Length; s++)
            {
                if (anEvt.frets[s] != -1)
                {
                    anEvt.fingers[s] = (sbyte) beat.Notes[beatNoteIdx].FingeringLeftHand;
                    beatNoteIdx++;
                }
            }
        }
    }
}
