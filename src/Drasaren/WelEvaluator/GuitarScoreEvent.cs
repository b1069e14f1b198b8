/*
 * Holds one guitar event's frets, string actions and expression data taken from an ExerciseEvent,
 * then derives chord summaries from them. GetExerciseEventData must run first, because it sets the
 * frets and actions that the indexers and the static chord pass read.
 * ComputeDerivedChordEventAttributes then uses the previous event to fill a missing lowest pressed
 * fret. It also packs the frets, made relative to the lowest sounding fret, into one integer
 * through Frets2chip.
 */
using MusicRepresentations;
using Privaren;

namespace Drasaren.WelEvaluator
{
    public class GuitarScoreEvent : ScoreEvent, IFretsAndActions, IFrets, IActions
    {
        public bool[] uniqueChordIndicators;
        public bool[] uniqueNoteSequenceIndicators;

        public IFrets frets;
        public int numPitchedStrings;
        public IActions actions;
        public ReadonlyArray<ExerciseEvent.Expression>? pitchDrift;

        public bool eventIsMonophonic;
        public bool eventIsHomophonic;
        public sbyte monoEventString;
        public sbyte monoEventFret;
        public int chordPressedStringCount;
        public sbyte chordLowestPressedFret;
        public sbyte chordLowestActiveFret;
        public int fingeringConfigurationChip;  // A base-24 number where each digit is the relative fret (+1) of one string

        public GuitarScoreEvent()
        {
            StringCount = 6;
            eventIsMonophonic = false;
            eventIsHomophonic = false;
            monoEventString = 0;
            monoEventFret = 0;
            chordLowestPressedFret = 0;
            chordLowestActiveFret = 0;
            fingeringConfigurationChip = -1;
            uniqueChordIndicators = new bool[9973];
            uniqueNoteSequenceIndicators = new bool[9973];
        }

        /// <summary>
        /// These explicit interface members forward to the frets and actions fields, so they need
        /// GetExerciseEventData to have assigned those fields.
        /// </summary>
        ActionType IActions.this[int index] => actions[index];
        int IActions.Length => actions.Length;

        sbyte IFrets.this[int index] => frets[index];
        int IFrets.Length => frets.Length;

        public int StringCount { get; private set; }

        public void GetExerciseEventData(ExerciseEvent exEvent)
        {
            frets = exEvent;
            currOnset = exEvent.Onset.ToSeconds();
            actions = exEvent;
            pitchDrift = exEvent.Expressions;
            numPitchedStrings = exEvent.GetPitchedStringCount();
            // A pitched-string count of zero leaves both flags false, and the mono string and fret
            // keep their previous values.
            eventIsMonophonic = numPitchedStrings == 1;
            eventIsHomophonic = numPitchedStrings > 1;
            if (eventIsMonophonic)
            {
                monoEventString = (sbyte)(exEvent.GetSinglePitchedStringIndex() ?? -1);
                monoEventFret = frets[monoEventString];
            }
        }

        public static void ComputeDerivedChordEventAttributes(GuitarScoreEvent currentEvent, GuitarScoreEvent prevEvent)
        {
            IFrets frets = currentEvent.frets;
            int stringCount = currentEvent.StringCount;
            int pressedStringCount = 0;
            // 99 is a sentinel above any real fret, so it survives the loop only if no string
            // matched.
            sbyte lowestPressedFret = 99;
            sbyte lowestActiveFret = 99;
            for (int i = 0; i < stringCount; i++)
            {
                bool stringIsUnmuted = currentEvent.StringHasPitch(i);
                if (stringIsUnmuted && lowestActiveFret > frets[i])
                {
                    lowestActiveFret = frets[i];
                }
                // Only sounding strings above fret 0 count as pressed, so an open string can lower
                // the active fret but not the pressed fret.
                if (stringIsUnmuted && frets[i] > 0)
                {
                    pressedStringCount++;
                    if (lowestPressedFret > frets[i])
                    {
                        lowestPressedFret = frets[i];
                    }
                }
            }
            // With no pressed string the value is carried over from prevEvent, so events must be
            // processed in order, each after its predecessor.
            if (lowestPressedFret == 99)
            {
                lowestPressedFret = prevEvent.chordLowestPressedFret;
            }
            // 99 remains when no sounding string had a lower fret, such as when no string has a
            // pitch.
            if (lowestActiveFret == 99)  // Chord with all strings open
            {
                lowestActiveFret = 0;
            }

            currentEvent.chordPressedStringCount = pressedStringCount;
            currentEvent.chordLowestPressedFret = lowestPressedFret;
            // This must be stored before the call below, because toRelativeFrets reads
            // chordLowestActiveFret from the instance.
            currentEvent.chordLowestActiveFret = lowestActiveFret;
            // The following field is used in score database decks with fingering information
            // in order to differentiate chords that share the same exact chroma but have different
            // fingering in different diagrams or in different exercises.
            currentEvent.fingeringConfigurationChip = Frets2chip(currentEvent.toRelativeFrets());
        }

        /// <summary>
        /// Makes frets relative so that the same shape played higher on the neck gives the same
        /// values. Example: with lowest active fret 3, a sounding string at fret 5 becomes 5 - 3 +
        /// 1 = 3. When the lowest active fret is 0, or a string has no pitch, the raw fret is kept.
        /// </summary>
        private IFrets toRelativeFrets()
        {
            sbyte[] relativeChordFrets = new sbyte[StringCount];
            for (int i = 0; i < StringCount; i++)
            {
                if (chordLowestActiveFret > 0 && this.StringHasPitch(i))
                {
                    relativeChordFrets[i] = (sbyte)((frets[i] - chordLowestActiveFret) + 1);  // Muted = 0, open = 1, 1st fret = 2, ...
                }
                else
                {
                    relativeChordFrets[i] = frets[i];
                }
            }
            return new TempFrets(relativeChordFrets);  // Not serializable but there is no need to serialize this temporary object.
        }

        /// <summary>
        /// Packs one base-24 digit per string, with string 0 as the least significant digit and
        /// each digit equal to the fret plus 1. Example: frets [1, 2] give 1*(1+1) + 24*(1+2) = 74.
        /// </summary>
        public static int Frets2chip(IFrets frets)
        {
            int chip = 0;
            int scale = 1;
            for (int i = 0; i < frets.Length; i++)
            {
                chip += scale * (1 + frets[i]);
                scale *= 24;
            }
            return chip;
        }
    }
}
