/// <summary>
/// Which song collection a collection page lists: the player's own songs, history, the top songs,
/// favourites or workouts.
/// </summary>
public enum CollectionSource
{
	MySongs,
	SongsHistory,
	TopSongs,
	SongsFavorites,
	Workouts
}
