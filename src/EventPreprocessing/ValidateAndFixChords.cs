using System.Linq;

namespace EventPreprocessing
{
    /// <summary>
    /// Checks the fingering of a chord (an event with more than one pitched string): every fretted string
    /// needs a finger of 1..4, and one finger may hold one fret only. A chord that fails gets its fingering
    /// from the chord fingering generator. Single notes pass unchanged.
    /// </summary>
    internal class ValidateAndFixChords : GenericCommandPreprocessor<StandardHarmonyMusicScoreExerciseEvent>
    {
        public override ExerciseEventBase ProcessOne(StandardHarmonyMusicScoreExerciseEvent anEvt)
        {
            if (FretsAndActions.GetPitchedStringCount(anEvt) > 1 && !HasValidFingering(anEvt))
                LimitChordsToFourFingersTransform.ConvertChordIntoSingleVoice(anEvt);
            return anEvt;
        }

        internal static bool HasValidFingering(ExerciseEventBase evt)
        {
            var fretted = Enumerable.Range(0, evt.frets.Length).Where(s => evt.frets[s] > 0).ToList();
            if (fretted.Any(s => evt.fingers[s] < 1 || evt.fingers[s] > 4))
                return false;
            // A finger on two different frets is impossible (a barre holds one fret).
            return fretted.GroupBy(s => evt.fingers[s]).All(g => g.Select(s => evt.frets[s]).Distinct().Count() == 1);
        }
    }
}
