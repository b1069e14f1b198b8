/// <summary>
/// Marks a song that a tutorial can play. No member is called through it.
/// </summary>
public interface ITutorialSong
{
}
