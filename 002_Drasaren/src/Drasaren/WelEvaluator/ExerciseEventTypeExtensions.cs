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
    }
}
