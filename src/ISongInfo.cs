/// <summary>
/// Marks a type that describes a song (id, title, artist, …). No member is called through it.
/// </summary>
public interface ISongInfo
{
}
