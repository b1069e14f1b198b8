using System.Collections.Generic;

namespace EventPreprocessing
{
    internal abstract class BaseNoteEventPreprocessor : NoteEventPreprocessor
    {
        public abstract NoteEvent ProcessOne(NoteEvent nextEvent);

        public IEnumerable<NoteEvent> Process(NoteEvent nextEvent)
        {
            // Because of the iterator, ProcessOne runs only when the result is enumerated, and it
            // runs again on each enumeration.
            var result = ProcessOne(nextEvent);
            yield return result; // May return null
        }

        public IEnumerable<NoteEvent> Flush()
        {
            yield break;
        }
    }
}
