/// <summary>
/// Icon of a home page smart link.
/// </summary>
public enum IconName
{
	Discover,
	Play,
	Favorite,
	History
}
