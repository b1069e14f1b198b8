/*
 * Passes only events of type TEvent to ProcessOne and yields its single, possibly null result.
 * Events of any other type produce an empty sequence and drop out, and Flush yields nothing.
 */
using System.Collections.Generic;

namespace EventPreprocessing
{
    internal abstract class GenericCommandPreprocessor<TEvent> : NoteEventPreprocessor where TEvent : ExerciseEventBase
    {
        public abstract ExerciseEventBase ProcessOne(TEvent nextEvent);

        public IEnumerable<ExerciseEventBase> Process(ExerciseEventBase nextEvent)
        {
            var specificEvent = nextEvent as TEvent;
            if (specificEvent != null)
            {
                var result = ProcessOne(specificEvent);
                yield return result; // May be null
            }
        }

        public IEnumerable<ExerciseEventBase> Flush()
        {
            yield break;
        }
    }
}
