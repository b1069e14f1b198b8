/*
 * Chains preprocessors so that each stage's output feeds the next through SelectMany; nothing runs
 * until the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace EventPreprocessing
{
    internal class PreprocessorPipeline : NoteEventPreprocessor
    {
        private readonly NoteEventPreprocessor[] preprocessors;

        public PreprocessorPipeline(NoteEventPreprocessor[] preprocessors)
        {
            this.preprocessors = preprocessors;
        }

        public IEnumerable<ExerciseEventBase> Process(ExerciseEventBase nextEvent)
        {
            return preprocessors.Aggregate(nextEvent.ToEnumerable(),
                (events, processor) => events.SelectMany(processor.Process));
        }

        public IEnumerable<ExerciseEventBase> Flush()
        {
            // Events flushed by an earlier stage pass through each later stage's Process before
            // that later stage's own Flush output is appended.
            return preprocessors.Aggregate(Enumerable.Empty<ExerciseEventBase>(),
                (events, processor) => events.SelectMany(processor.Process).Concat(processor.Flush()));
        }
    }
}
