/// <summary>The learning paths the player can choose for the Learn stage of a daily lesson.</summary>
public enum LearnPathType
{
    Knowledge,
    Lead,
    Rhythm,
}
