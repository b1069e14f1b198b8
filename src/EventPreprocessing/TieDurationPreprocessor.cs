/*
 * Works out how long each string's note really sounds by extending it across later beats that tie
 * into it. Each beat is queued with every string set to the beat's own length. Each later beat
 * extends queued beats that are still open. A beat is complete once a following beat extends none
 * of its notes. Beats leave in arrival order, so a complete beat waits behind an incomplete one.
 * Flush empties the queue.
 */
using System.Collections.Generic;

namespace EventPreprocessing
{
  class TieDurationPreprocessor : GenericBufferingPreprocessor<GpBeatEvent>
  {
    private readonly Queue<PendingEvent> pendingEvents = new Queue<PendingEvent>();

    public override IEnumerable<ExerciseEventBase> Process(GpBeatEvent eventBuilder)
    {
      foreach (PendingEvent pendingEvent in pendingEvents)
      {
        if (!pendingEvent.IsComplete && !UpdateDuration(pendingEvent.EventBuilder, eventBuilder))
          pendingEvent.IsComplete = true;
      }
      // Completion is checked before the new beat is queued, so a beat is never compared with
      // itself.
      while (pendingEvents.Count > 0 && pendingEvents.Peek().IsComplete)
        yield return pendingEvents.Dequeue().EventBuilder;
      eventBuilder.durationsPerNote.Fill(eventBuilder.time.Duration);
      pendingEvents.Enqueue(new PendingEvent(eventBuilder));
    }

    public override IEnumerable<ExerciseEventBase> Flush()
    {
      while (pendingEvents.Count > 0)
        yield return pendingEvents.Dequeue().EventBuilder;
    }

    private static bool UpdateDuration(GpBeatEvent previous, GpBeatEvent next)
    {
      bool updated = false;
      for (int index = 0; index < previous.frets.Length; ++index)
      {
        if (previous.frets[index] != -1 && next.Ties[index] == GuitarProFileTool.Tie.Close)
        {
          // The union is taken with previous's own range, so each new tied beat widens the span
          // from previous's start.
          previous.durationsPerNote[index] = previous.time.Union(next.time, false).Duration;
          updated = true;
        }
      }
      return updated;
    }

    private class PendingEvent
    {
      public readonly GpBeatEvent EventBuilder;

      public PendingEvent(GpBeatEvent eventBuilder)
      {
        EventBuilder = eventBuilder;
      }

      public bool IsComplete { get; set; }
    }
  }
}
