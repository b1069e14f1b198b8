/// <summary>
/// Gives implementers a read-only TimeRange describing their time span.
/// </summary>
public interface ITimed
{
    TimeRange Time { get; }
}
