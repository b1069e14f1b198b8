/// <summary>
/// Plain counters for score, accuracy sum and count, and longest chain.
/// </summary>
public class TrainingScoreStats
{
    public int Score;
    public float AccuracySum;
    public int NumberOfAccuracyResults;
    public int MaximumChain;
}
