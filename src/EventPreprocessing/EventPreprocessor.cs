namespace EventPreprocessing
{
    /// <summary>
    /// The steps every beat with notes inside the Guitar Pro region pass goes through. The steps of the
    /// Guitar Pro loader before the region pass have already run, so the default chain holds no further
    /// step: each event comes out as it went in.
    /// </summary>
    internal static class EventPreprocessor
    {
        public static readonly NoteEventPreprocessor DefaultChain = new PreprocessorPipeline(new NoteEventPreprocessor[0]);
    }
}
