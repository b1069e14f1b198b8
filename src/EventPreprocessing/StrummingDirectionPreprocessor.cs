/*
 * Sets each beat's strum direction by handing StrummingDirectionLoader the beat, its per-string
 * actions, its running quarter-note position, and the detection and display modes. The event is
 * then returned with whatever that call changed.
 */
using System;

namespace EventPreprocessing
{
  class StrummingDirectionPreprocessor : GenericCommandPreprocessor<GpBeatEvent>
  { 
    private readonly StrummingDisplayMode displayMode;
    private readonly sbyte[] stringValues;

    public StrummingDirectionPreprocessor(StrummingDisplayMode displayMode, sbyte[] stringValues)
    {
      this.displayMode = displayMode;
      this.stringValues = stringValues;
    }

    public override ExerciseEventBase ProcessOne(GpBeatEvent eventBuilder)
    {
      TimingPreprocessor.Context timingContext = eventBuilder.TimingContext;
      // The timing context and detection mode must be set by earlier steps. If either is missing,
      // this throws rather than passing the event on.
      if (timingContext == null)
        throw new InvalidOperationException("StrummingDirectionPreprocessor: No timing context in GpEvaluatorEventBuilder");
      if (!eventBuilder.StrummingDetectionMode.HasValue)
        throw new InvalidOperationException("StrummingDirectionPreprocessor: No StrummingDetectionMode in GpEvaluatorEventBuilder");
      StrummingDirectionLoader.GetStrummingDirection(stringValues, eventBuilder.GpBeat, eventBuilder.actions, timingContext.RunningBeat4thNotes, eventBuilder.StrummingDetectionMode.Value, displayMode);
      return eventBuilder;
    }
  }
}
