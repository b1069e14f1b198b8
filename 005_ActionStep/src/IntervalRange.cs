/// <summary>
/// Which part of the singer's range a break-out level's notes are taken from.
/// </summary>
public enum IntervalRange
{
    Low = 1,
    Middle,
    High
}
