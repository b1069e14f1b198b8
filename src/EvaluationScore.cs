/*
 * Holds one onboarding round's level, timing, accuracy and skipped flag. The constructor fixes all
 * four because every setter is private.
 */
using Evaluation;

public class EvaluationScore
{
    public EvaluationScore(float level, float timing, float accuracy, bool skipped)
    {
        Level = level;
        Timing = timing;
        Accuracy = accuracy;
        Skipped = skipped;
    }

    public float Level { get; private set; }
    public float Timing { get; private set; }
    public float Accuracy { get; private set; }
    public bool Skipped { get; private set; }
}
