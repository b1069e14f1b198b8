using System.Collections.Generic;

namespace EventPreprocessing
{
    /// <summary>
    /// One step of turning a score's events into exercise events: each event in gives zero or more
    /// out (in order); Flush gives what the step still holds at the end of the score.
    /// </summary>
    internal interface NoteEventPreprocessor
    {
        IEnumerable<ExerciseEventBase> Process(ExerciseEventBase nextEvent);
        IEnumerable<ExerciseEventBase> Flush();
    }
}
