/// <summary>
/// An immutable measure-and-beat pair for the playhead.
/// </summary>
public struct PlaybackPosition
{
    public readonly int Measure;

    public readonly int Beat;

    public PlaybackPosition(int measure, int beat)
    {
        this.Measure = measure;
        this.Beat = beat;
    }
}
