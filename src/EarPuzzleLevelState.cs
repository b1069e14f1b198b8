/// <summary>
/// Progress of one ear puzzle level: not played yet, played but not solved, or completed.
/// </summary>
public enum EarPuzzleLevelState
{
    Unplayed,
    Played,
    Completed
}
