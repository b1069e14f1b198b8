/// <summary>
/// Pairs a measure index with a beat inside that measure.
/// </summary>
public struct MusicScorePosition
{
    public readonly int Measure;
    public readonly int Beat;

    public MusicScorePosition(int measure, int beat)
    {
        Measure = measure;
        Beat = beat;
    }
}
