/// <summary>
/// Where a piece of media content (MediaContent) comes from. The game's code names no origin, so
/// none is declared here.
/// </summary>
public enum TypeOfContentOrigin
{
}
