// The game's strum directions of a chord.
public enum StrumDirection
{
    Unknown,
    Down,
    Up
}
