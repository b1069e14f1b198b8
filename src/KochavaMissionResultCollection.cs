/// <summary>
/// The timing of a played part: how many correctly played events fell in each timing grade, in
/// the order of GradeBitTimings (early, a bit early, perfect, a bit late, late).
/// </summary>
public class KochavaMissionResultCollection
{
    private readonly int[] correctlyPlayedEventsByTiming;

    public KochavaMissionResultCollection(int[] correctlyPlayedEventsByTiming)
    {
        this.correctlyPlayedEventsByTiming = correctlyPlayedEventsByTiming;
    }

    /// <summary>
    /// The share (0 to 1) of the correctly played events that got this timing grade; 0 when none
    /// were counted. Counts 1, 2, 6, 1, 0 give 0.6 for Perfect.
    /// </summary>
    public float GetInaccuracyPercentage(GradeBitTimings timing)
    {
        int total = 0;
        foreach (int count in correctlyPlayedEventsByTiming)
        {
            total += count;
        }
        int index = (int)timing;
        if (total == 0 || index >= correctlyPlayedEventsByTiming.Length)
        {
            return 0f;
        }
        return (float)correctlyPlayedEventsByTiming[index] / total;
    }
}
