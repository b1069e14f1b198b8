using System;

public static partial class AnnotationProcessor
{
    /// <summary>
    /// Timing texts of the song's annotations: "/disabletimingtexts" hides the timing texts from
    /// its time on, "/restoretimingtexts" shows them again. Before the first such annotation and
    /// after a reset they are shown. The value goes to <see cref="TimingTextsDisabled"/>.
    /// </summary>
    private class DisableTimingTextAnnotationProcessor : AnnotationProcessingBase
    {
        private const string DisablePrefix = "/disabletimingtexts";
        private const string RestorePrefix = "/restoretimingtexts";

        public DisableTimingTextAnnotationProcessor()
        {
            _prefixes = new[] { DisablePrefix, RestorePrefix };
        }

        protected override void CurrentIndexChanged()
        {
            bool disabled = CurrentAnnotation != null && CurrentAnnotation.Value.Annotation.StartsWith(DisablePrefix);
            _timingTextsDisabled.OnNext(disabled);
        }
    }
}
