/*
 * Turns a beat's score position into audio time through the time grid. The start comes from the
 * context's measure id and running quarter-note offset. The end comes from that offset plus the
 * beat's length in quarter notes.
 */
using System;

namespace EventPreprocessing
{
  class TimingPreprocessor : GenericCommandPreprocessor<GpBeatEvent>
  {
    private readonly MusicScoreTimeGrid timeGrid;

    public TimingPreprocessor(MusicScoreTimeGrid timeGrid)
    {
      this.timeGrid = timeGrid;
    }

    public override ExerciseEventBase ProcessOne(GpBeatEvent eventBuilder)
    {
      Context timingContext = eventBuilder.TimingContext;
      if (timingContext == null)
        throw new InvalidOperationException("TimingPreprocessor: No timing context in GpEvaluatorEventBuilder");
      TimeSpan startTime = timeGrid.GetAudioTimeForMusicScoreTime(timingContext.RolledOutMeasureId, (double) timingContext.RunningBeat4thNotes);
      // Example: offset 2 with Duration4thNotes 1 looks up score times 2 and 3 in the same
      // measure.
      TimeSpan endTime = timeGrid.GetAudioTimeForMusicScoreTime(timingContext.RolledOutMeasureId, (double) (timingContext.RunningBeat4thNotes + eventBuilder.Duration4thNotes));
      eventBuilder.time = TimeRange.FromStartAndEnd(startTime, endTime);
      return eventBuilder;
    }

    /// <summary>
    /// Holds the measure id and quarter-note offset that both this step and the strumming step
    /// read. Both are fixed at construction.
    /// </summary>
    public class Context
    {
      public readonly int RolledOutMeasureId;
      public readonly float RunningBeat4thNotes;

      public Context(int rolledOutMeasureId, float runningBeat4thNotes)
      {
        RolledOutMeasureId = rolledOutMeasureId;
        RunningBeat4thNotes = runningBeat4thNotes;
      }
    }
  }
}
