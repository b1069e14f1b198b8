/// <summary>
/// The result of one skill-test (or exercise) evaluation: the level reached, the timing and
/// accuracy scores behind it, and whether the player skipped it. Made by the evaluators'
/// GetResult and kept in the onboarding state as the lead and rhythm scores.
/// </summary>
public class TestResult
{
    public TestResult(float level, float timing, float accuracy, bool skipped)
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
