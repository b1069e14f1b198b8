namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Acceptance thresholds of the evaluators.
    /// percussionThreshs: [0] peak loudness, [1] decay rate (early peak over later minimum),
    /// [2] punchyness (1 - tonal peak share), [3] share of the mic level left after crosstalk.
    /// </summary>
    internal static class EvaluatorThresholds
    {
        public static readonly float[] percussionThreshs = { 0.05f, 1.2f, 0.2f, 0.25f };
    }
}
