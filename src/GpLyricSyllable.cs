/// <summary>
/// Safe representation of lyrics in GP files.
/// </summary>
public class GpLyricSyllable : ITimed
{
    /// <summary>
    /// Actual lyrics text.
    /// </summary>
    public readonly string Text;
    public TimeRange Time { get; private set; }

    /// <summary>
    /// Time and text are stored unchecked; the converter only builds ranges that start at a note's
    /// start and end at its end.
    /// </summary>
    internal GpLyricSyllable(TimeRange time, string text)
    {
        Time = time;
        Text = text;
    }
}
