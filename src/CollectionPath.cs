/// <summary>
/// Follows a collection deep link: with no key it shows the song menu, with a known key it opens
/// the matching algorithm-built collection under a fixed title, and any other key does nothing.
/// </summary>
public class CollectionPath : DeepLinkPath
{
    public CollectionPath() { }
    public CollectionPath(string collectionKeyOrId)   { CollectionKeyOrId = collectionKeyOrId; }

    /// <summary>
    /// Set only by the constructor; the parameterless one leaves it null, which Follow treats like
    /// an empty key.
    /// </summary>
    public string CollectionKeyOrId { get; private set; }

    public override void Follow(string origin)
    {
        // A bare "collection" link opens the song menu.
        if (string.IsNullOrEmpty(CollectionKeyOrId))
        {
            TopMenuPage<SongMenuPage>.Show();
        }
        else
        {
            // Matching is exact and case-sensitive, so "My" matches no case.
            switch (CollectionKeyOrId)
            {
                // Only these keys open a collection, and "user" and "my" both show the user's
                // songs.
                case "user":
                case "my":
                    ShowCollection(CollectionAlgorithm.MySongs, "My Songs");
                    break;
                case "history":
                    ShowCollection(CollectionAlgorithm.SongsHistory, "History");
                    break;
                case "discover":
                    ShowCollection(CollectionAlgorithm.TopSongs, "Discover", true);
                    break;
                case "favorites":
                    ShowCollection(CollectionAlgorithm.SongsFavorites, "Favorites");
                    break;
            }
        }
    }
}
