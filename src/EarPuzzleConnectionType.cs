/// <summary>
/// How an ear puzzle connection relates the pitches of its two ends: no condition, or the target
/// lower than, higher than or equal to the source.
/// </summary>
public enum EarPuzzleConnectionType
{
    Unconditional,
    GreaterThan,
    MinorThan,
    Equal
}
