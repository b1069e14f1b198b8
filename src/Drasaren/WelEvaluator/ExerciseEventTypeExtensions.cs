namespace Drasaren.WelEvaluator
{
    public static class ExerciseEventTypeExtensions
    {
        /// <summary>
        /// A single note with a bend also counts as a single-note event.
        /// </summary>
        public static bool IsSingleNoteEvent(this ExerciseEventType eventType)
        {
            return eventType == ExerciseEventType.singleNote || eventType == ExerciseEventType.singleNoteWithBend;
        }

        /// <summary>
        /// Chord areas are the regions played over one chord: arpeggio, strumming and strumming
        /// pattern regions.
        /// </summary>
        public static bool IsChordAreaEvent(this ExerciseEventType eventType)
        {
            return eventType == ExerciseEventType.ArpeggioRegion || eventType == ExerciseEventType.StrummingRegion
                || eventType == ExerciseEventType.StrummingPatternRegion;
        }

        /// <summary>
        /// Meta events mark regions, titles, texts and cues: nothing is played on them, so they get no
        /// evaluation and no timing feedback.
        /// </summary>
        public static bool IsMetaEvent(this ExerciseEventType eventType)
        {
            switch (eventType)
            {
                case ExerciseEventType.Arpeggio:
                case ExerciseEventType.ArpeggioWithDiagram:
                case ExerciseEventType.ClearArpeggio:
                case ExerciseEventType.Strumming:
                case ExerciseEventType.ArpeggioRegion:
                case ExerciseEventType.StrummingRegion:
                case ExerciseEventType.StrummingPatternRegion:
                case ExerciseEventType.TITLE:
                case ExerciseEventType.TextEvent:
                case ExerciseEventType.Cue:
                    return true;
                default:
                    return false;
            }
        }
    }
}
