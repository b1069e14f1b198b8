/*
 * Parses each beat's text into annotations timed from the beat's start and stores them on the
 * event, also appending them to the shared list when one was given.
 */
using System.Collections.Generic;
using System.Linq;

namespace EventPreprocessing
{
  class AnnotationPreprocessor : GenericCommandPreprocessor<GpBeatEvent>
  {
    private readonly List<ExerciseAnnotation> collectedAnnotations;

    public AnnotationPreprocessor(List<ExerciseAnnotation> collectedAnnotations)
    {
      this.collectedAnnotations = collectedAnnotations;
    }

    public override ExerciseEventBase ProcessOne(GpBeatEvent eventBuilder)
    {
      eventBuilder.Annotations = ExerciseAnnotation.Parse(eventBuilder.GpBeat.Text, eventBuilder.time.Start).ToList();
      // A null list skips collection. Otherwise the caller's list grows as each event passes
      // through.
      if (collectedAnnotations != null)
        collectedAnnotations.AddRange(eventBuilder.Annotations);
      return eventBuilder;
    }
  }
}
