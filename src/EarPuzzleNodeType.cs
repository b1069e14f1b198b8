/// <summary>
/// The kind of a node in an ear puzzle: where the melody starts, a slot for a note, or the goal.
/// </summary>
public enum EarPuzzleNodeType
{
    Start,
    Slot,
    Goal,
}
