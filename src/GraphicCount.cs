/// <summary>
/// Mutable tallies: score, summed accuracy with result count, and longest chain.
/// </summary>
public class GraphicCount
{
  public int Score;
  public float AccuracySum;
  public int NumberOfAccuracyResults;
  public int MaximumChain;
}
