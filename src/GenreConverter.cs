/// <summary>
/// Converts a Genre to the name the server lists in a task's genres ("rock", "pop", …).
/// </summary>
public static class GenreConverter
{
	public static string GenreToString(Genre genre)
	{
		return genre.ToString().ToLowerInvariant();
	}
}
