/// <summary>The player's notation settings (which notations are shown); NotationManager holds them.</summary>
public interface INotationSettings
{
}
