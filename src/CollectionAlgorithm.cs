/// <summary>
/// The rule by which a smart collection is filled (hot, top or trending songs, the user's own,
/// played, completed, not yet completed or favourite songs).
/// </summary>
public enum CollectionAlgorithm
{
    HotSongs,
    MySongs,
    SongsHistory,
    TopSongs,
    TrendingSongs,
    SongsCompleted,
    SongsUncompleted,
    SongsFavorites
}
