/*
 * Passes an event on only if a string has a fret other than -1 or its type is a meta event. Flush
 * yields nothing because nothing is held back.
 */
using System.Collections.Generic;
using System.Linq;

namespace EventPreprocessing
{
  class DropEmptyEventsPreprocessor : NoteEventPreprocessor
  {
    public IEnumerable<ExerciseEventBase> Process(ExerciseEventBase inputEvent)
    {
      if (inputEvent.frets.Any(fret => fret != -1) || Drasaren.WelEvaluator.ExerciseEventTypeExtensions.IsMetaEvent(inputEvent.type))
        yield return inputEvent;
    }

    public IEnumerable<ExerciseEventBase> Flush()
    {
      yield break;
    }
  }
}
