using System.Collections.Generic;
using System.Linq;
using Privaren;

namespace Drasaren.WelEvaluator
{
    public class PianoDifficultyFeatureExtractor
    {
        /// <summary>
        /// Pitch classes treated as black keys in CountPitchClassesFrom.
        /// </summary>
        private static readonly int[] BLACK_KEYS = new int[5]{2,4,7,9,11}; // pitch classes corresponding to black keys.

        // maps scale positions in chromatic scale into key colors on a piano. e.g. 0 is white key '1' and 1 is black key '1'
        private static readonly Dictionary<int, sbyte> major_scale_map = new Dictionary<int, sbyte>(){
            {1, 0}, {2, 1}, {3, 0}, {4, 1}, {5, 0}, {6, 0}, {7, 1}, {8, 0}, {9, 1}, {10, 0}, {11, 1}, {12, 0}
        };

        /**
        * Infers difficulty features from sheet and pitch info of given PianoScoreEvent and inputs to feature matrix of given LinearDifficultyEstimationModel.
        */
        public static void ComputeGlobalEventFeatures(PianoScoreEvent pianoEvent, LinearDifficultyEstimationModel difficultyModel)
        {
            // Feature matrix columns used here: 1 is hand spanning, 2 is black-key count, 3 is
            // fingering difficulty, 4 is transition difficulty.
            difficultyModel.songFeatureMatrix[pianoEvent.eventId, 2] = CountPitchClassesFrom(pianoEvent.currPitches);    // black key count
            difficultyModel.songFeatureMatrix[pianoEvent.eventId, 1] = HandSpanningFactor(pianoEvent);
        }

        private static float HandSpanningFactor(PianoScoreEvent pianoEvent)
        {
            float howMuchMovingHand = 1;
            // The weight is 4 for two hands, 3 when the right hand is empty, and 1 otherwise.
            if (pianoEvent.currNumHands == 2)
            {
                return howMuchMovingHand = 4;
            }

            if (pianoEvent.currPitchesRH.Any(pitch => pitch == -1))
            {
                return howMuchMovingHand = 3;
            }

            return howMuchMovingHand;
        }

        /**
        *  Looks at the transition between two events and assigns a numeric weight to how hard it is to move the fingers from one to another.
        *  Input is left and right hand pitch onsets (both optional).
        *  Output is a hardness score that denotes difficulty of transition.
        */
        public static void EstimateEventTransitionDifficulty(PianoScoreEvent previousEvent, PianoScoreEvent currentEvent, LinearDifficultyEstimationModel difficultyModel)
        {
            float lhDistWeights = PianoKeyboardDifficultyEstimator_PitchersArrayToTransitionWeight(previousEvent.currPitchesLH, currentEvent.currPitchesLH);
            float rhDistWeights = PianoKeyboardDifficultyEstimator_PitchersArrayToTransitionWeight(previousEvent.currPitchesRH, currentEvent.currPitchesRH);
            float sumDistWeights = lhDistWeights + rhDistWeights;

            // The transition is stored in the row of the previous event, not the current one.
            difficultyModel.songFeatureMatrix[previousEvent.eventId, 4] = sumDistWeights;
        }

        private static float PianoKeyboardDifficultyEstimator_PitchersArrayToTransitionWeight(int[] PreviousNoteHand, int[] CurrenNoteHand)
        {
            //Note: Pitches array is always sorted by lower pitch first.
            //1. if the previous event not found => 0
            //else eventPitch.Length;
            int PreNoteHand;
            // A hand marked {-1} counts as zero notes, so any transition into or out of an empty
            // hand gives weight 0.
            if (System.Array.Exists(PreviousNoteHand, td => td == -1)) {
                PreNoteHand = 0;
            } else {
                PreNoteHand = PreviousNoteHand.Length;
            }

            //2.if the current event not found => 0
            //else eventPitch.Length;
            int Note_Hand;
            if (System.Array.Exists(CurrenNoteHand, td => td == -1)) {
                Note_Hand = 0;
            } else {
                Note_Hand = CurrenNoteHand.Length;
            }
            
            float squaredC = 0f;
            float squashOrStreams = 0f;
            float slowOrFast = 0f;
            float distanceWeight = 0f;

            if (PreNoteHand == 1 && Note_Hand == 1 ||
                PreNoteHand == 1 && Note_Hand > 1 ||
                PreNoteHand > 1 && Note_Hand == 1)
            {
                slowOrFast = NoteTransitionSpeed(PreNoteHand, Note_Hand);
                distanceWeight = SingleNoteEstimator(PreviousNoteHand, CurrenNoteHand);
            }

            else if (PreNoteHand > 1 && Note_Hand > 1)
            {
                squaredC = ChordComplexityFactor(PreviousNoteHand, CurrenNoteHand); //chord complexity factor
                squashOrStreams = ChordSquashOrStretch(PreviousNoteHand, CurrenNoteHand);
                slowOrFast = NoteTransitionSpeed(PreNoteHand, Note_Hand);
                distanceWeight = SingleNoteEstimator(PreviousNoteHand, CurrenNoteHand);
            }

            // The distance weight multiplies the other terms. An equal first pitch gives 0 however
            // the chord changes. Example: 3 notes moving to 1 note 7 semitones away gives (1 +
            // 0.4) * 7/12 = 0.82.
            float d2g = (1 + squaredC + squashOrStreams + slowOrFast) * distanceWeight;
            return d2g; //how difficult to move from previous events to the current event
        }

        private static float ChordComplexityFactor(int[] previousPitches, int[] currentPitches)
        {
            //1 define the diff points: (last-first)
            int currentSpan = currentPitches[currentPitches.Length - 1] - currentPitches[0];
            int previousSpan = previousPitches[previousPitches.Length - 1] - previousPitches[0];

            float squaredC = 0f;

            // 2. squaredC:
            if (previousSpan > currentSpan)
            {
                // Only a narrowing span scores. A span going from 16 to 3 semitones gives 1.0.
                squaredC = (previousSpan - currentSpan) / 13f; //how many semitones are needed for landing to the current event notes
            }

            return squaredC;
        }

        /**
        * Gives a "hardness factor" based on how many notes fewer the current event has than the previous one.
        * @param fastCountC The number of notes in the previous event.
        * @param noteCountDiff The number of notes in the current event.
        */
        private static float NoteTransitionSpeed(int fastCountC, int noteCountDiff)
        {
            int fastC = fastCountC - noteCountDiff;
            float slowOrFast = 0f;
            if (fastC > 0)
            {
                // Only a drop in note count scores; for example 5 notes to 2 notes gives 0.6.
                slowOrFast = fastC / 5f;
            }

            return slowOrFast;
        }

        /**
        * Distance calculation based on MIDI distance between the first notes of two events. 12 = 1.0, larger distances are squared.
        */
        private static float SingleNoteEstimator(int[] previousPitches, int[] currentPitches)
        {
            int powC = 2; // when finger switch more than one octave, the movement become far more difficult for the amateur players
            int moreThanO = System.Math.Abs(currentPitches[0] - previousPitches[0]);
            float reachability = 0;
            reachability = moreThanO / 12f;

            if (moreThanO > 12)
            {
                // Beyond an octave the ratio is squared, so 24 semitones gives 4.0 and 13
                // semitones gives about 1.17.
                reachability = (float) System.Math.Pow(reachability, powC);
            }

            return reachability;
        }

        private static float ChordSquashOrStretch(int[] previousPitches, int[] currentPitches)
        {
            float squashOrStreams = 0f;

            if (currentPitches.Length != previousPitches.Length)
            {
                return squashOrStreams;
            }

            var P2_h = PitchesToKeyColors(previousPitches);
            var P1_h = PitchesToKeyColors(currentPitches);

            // The sum is divided by the length as a float, giving the fraction of key colours that
            // change, from 0 to 1.
            squashOrStreams = P1_h.ZipWith(P2_h, (p1, p2) => p1 == p2 ? 0 : 1).Sum() / (float) previousPitches.Length;

            return squashOrStreams;
        }

        /*
        * Only look at the current event and provide a difficulty score based on pitch and intervals inside the chord/note.
        * Input is left and right hand pitch onsets (both optional).
        * Output is a hardness score that denotes difficulty of the event itself.
        */
        public static void EstimateEventFingeringDifficulty(PianoScoreEvent pianoEvent, LinearDifficultyEstimationModel difficultyModel)
        {
            var leftHand = pianoEvent.currPitchesLH;
            var rightHand = pianoEvent.currPitchesRH;
            var lh = PianoKeyboardDifficultyEstimator_PitchersArrayDifficulty(leftHand);
            var rh = PianoKeyboardDifficultyEstimator_PitchersArrayDifficulty(rightHand);
            var preVal = lh + rh;
            difficultyModel.songFeatureMatrix[pianoEvent.eventId, 3] = preVal;
        }

        private static float PianoKeyboardDifficultyEstimator_PitchersArrayDifficulty(int[] pitchyL)
        {
            int vTemp = 0;
            // Set current vTemp value to 0 if emptyData Point is found. 
            // vTemp > 1 If there are 2 notes in 1 chord
            // vTemp == 1 if there is only 1 note/no chord
            // vTemp == 0 if no note.        
            {
                // Empty hands ({-1}) score 0, but still pass through PianoNoteOctaveTransition,
                // which reads the -1.
                if (System.Array.Exists(pitchyL, q => q == -1)) {
                    vTemp = 0;
                } else {
                    vTemp = pitchyL.Length;
                }
            }

            float pianofingering = 0f;

            if (vTemp == 1)
            {
                pianofingering = 1f;
            }
            else if (vTemp == 2)
            {
                pianofingering = IsItBlackKeyOrNot(pitchyL);
            }
            else if (vTemp > 2)
            {
                pianofingering = ChordFeasibility(pitchyL);
            }

            // Scaled by the distance of the lowest pitch from middle C (60).
            pianofingering *= PianoNoteOctaveTransition(pitchyL);
            return pianofingering;
        }

        /*
        * Estimate the relative difficulty of excecuting the given interval, relative to the center pitch.
        * Returns a number in the range 1 -> 2+
        */

        private static float PianoNoteOctaveTransition(int[] pitchyL)
        {
            // Within one octave of 60 the factor is 1; at 36 (2 octaves) it is ln 2 + 1 ≈ 1.69.
            var Distance = System.Math.Abs(pitchyL[0] - 60) / 12f;
            var powRDistanceLog = 1f;
            if (Distance > 1)
            {
                powRDistanceLog = (float) System.Math.Log(Distance) + 1;
            }

            return powRDistanceLog;
        }

        /*
        * Estimate the relative difficulty of playing the given interval with two notes
        * Returns a number in the range 1 -> 2+
        */
        private static float IsItBlackKeyOrNot(int[] pitchyL)
        {
            // Find interval.
            var diffL = DifficultyUtils.Diff(pitchyL);
            var has2Keys = IntervalDifficulty(diffL.First());

            // Mode (pianofingering scale) difficulty patches
            var checker = ModeAndBlackKeyDifficultyPatch(has2Keys, pitchyL);
            var relativeDifficulty = has2Keys + checker;

            return relativeDifficulty;
        }

        /*
        * Estimate the relative difficulty of playing the given chord (given as an ordered list of pitches)
        * Returns a number in the range 1 -> 2+
        */
        private static float ChordFeasibility(int[] pitchyL)
        {
            // We attempt to represent the complexity of a chord by assigning weights to its constituent intervals and determining the total complexity.
            var diffL = DifficultyUtils.Diff(pitchyL);
            var n = 0;

            for (var i = 0; i < diffL.Length; i++)
            {
                n = n + IntervalDifficulty(diffL[i]);
            }

            var checker = ModeAndBlackKeyDifficultyPatch(n, pitchyL);
            var qnValue = n + checker;

            return qnValue;
        }

        /*
        *  Given the relative difficulty of playing the given intervals that constitute a chord, adapt it by searching for special patterns and modifying via their pitch qualities.
        *  @param relativeDifficulty  The closeness, n -> infinity.
        *  @return NoteTransitionSpeed The Mode patchy rate in float
        */
        private static float ModeAndBlackKeyDifficultyPatch(int relativeDifficulty, int[] pitchyL)
        {
            var NoteTransitionSpeed = 0f;

            var DiffToNumBlacky = CountPitchClassesFrom(pitchyL);
            // If every pitch is a distinct black key class, the extra is 20% of the difficulty; a
            // mix gives 40%; all white keys give 0.
            var isLowBoundofNoteTransitionSpeed = DiffToNumBlacky == pitchyL.Length;

            if (isLowBoundofNoteTransitionSpeed)
            {
                NoteTransitionSpeed = relativeDifficulty * 0.2f;
            }
            else if (DiffToNumBlacky > 0 && DiffToNumBlacky < pitchyL.Length)
            {
                NoteTransitionSpeed = relativeDifficulty * 0.4f;
            }

            return NoteTransitionSpeed;
        }

        /*
        * Look up the difficulty of an interval, capped at 13 semitones.
        */
        private static int IntervalDifficulty(int interval)
        {
            // Both the absolute value and the cap are applied, so the lookup table must have at
            // least 14 entries.
            var cappedInterval = System.Math.Min(System.Math.Abs(interval), 13);
            return PianoKnowledgeBase.IntervalModeDifficulty[cappedInterval];
        }

        /*
        * Count how many distinct pitch classes of a chord fall on black keys.
        * @param pitches: A list of integer keys/pitches.
        * @return out The number of distinct black-key pitch classes in the chord.
        */
        private static int CountPitchClassesFrom(int[] pitches)
        {
            var pitchClasses = DifficultyUtils.GetPitchClasses(pitches);
            // Intersect removes duplicates, so octave doublings of the same black key count once.
            var inBlack = pitchClasses.Intersect(BLACK_KEYS);

            var cinBlack = inBlack.ToList();
            var noteCount = cinBlack.Count();

            return noteCount;
        }

        /*
        *  Convert an array of pitches to the set of key colors that they represent in a major scale, with white keys on a piano being 0 and black being 1.
        *  @param pitches
        *  @return keyColors An array of key color values.
        */
        public static sbyte[] PitchesToKeyColors(int[] pitches)
        {
            var pitchClasses = DifficultyUtils.GetPitchClasses(pitches);
            var keyColors = new sbyte[pitchClasses.Length];

            for (var index = 0; index < pitchClasses.Length; index++)
            {
                // Each pitch class must be a key from 1 to 12 in major_scale_map.
                keyColors[index] = major_scale_map[pitchClasses[index]];
            }

            return keyColors;
        }
    }
}
