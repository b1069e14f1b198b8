/// <summary>
/// Result tallies for a voice minigame: a completion flag, an accuracy sum with its count, and a
/// count for each grade.
/// </summary>
public class GenericStats
{
    public bool Completed;
    public float AccuracySum;
    public int NumberOfAccuracyResults;
    public int NumberOfGreatResults;
    public int NumberOfGoodResults;
    public int NumberOfOkResults;
    public int NumberOfBadResults;
}
