/// <summary>
/// What a delivery voice trainer run reached: the score, the longest chain, and the summed
/// accuracy of the landed notes with their count (the end screen shows the mean).
/// </summary>
public class DeliveryVoiceTrainerGameResult
{
    public int Score;
    public int MaximumChain;
    public float AccuracySum;
    public int NumberOfAccuracyResults;
}
