/*
 * Sends events of type TEvent to the typed Process. Any other event, null included, triggers Flush
 * instead and is not itself returned.
 */
using System.Collections.Generic;

namespace EventPreprocessing
{
  abstract class GenericBufferingPreprocessor<TEvent> : NoteEventPreprocessor
    where TEvent : ExerciseEventBase
  {
    public abstract IEnumerable<ExerciseEventBase> Process(TEvent inputEvent);
    public abstract IEnumerable<ExerciseEventBase> Flush();

    public IEnumerable<ExerciseEventBase> Process(ExerciseEventBase inputEvent)
    {
      TEvent typedEvent = inputEvent as TEvent;
      return typedEvent != null ? Process(typedEvent) : Flush();
    }
  }
}
