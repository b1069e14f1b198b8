/*
 * Adapts a one-in, one-out ProcessOne to the sequence interface. Process yields exactly one result
 * per event, null included, and Flush yields nothing.
 */
using System.Collections.Generic;

namespace EventPreprocessing
{
    internal abstract class BaseNoteEventPreprocessor : NoteEventPreprocessor
    {
        public abstract ExerciseEventBase ProcessOne(ExerciseEventBase nextEvent);

        public IEnumerable<ExerciseEventBase> Process(ExerciseEventBase nextEvent)
        {
            var result = ProcessOne(nextEvent);
            yield return result; // May return null
        }

        public IEnumerable<ExerciseEventBase> Flush()
        {
            yield break;
        }
    }
}
