/// <summary>
/// Maps a collection key to a song collection page, or opens the song menu when no key was given;
/// user and my both open My Songs, and only discover is flagged as discovery.
/// </summary>
public class CollectionFollower : Follower
{
	public CollectionFollower()
	{
	}

	public CollectionFollower(string collectionKeyOrId)
	{
		CollectionKeyOrId = collectionKeyOrId;
	}

	public string CollectionKeyOrId { get; private set; }

	public override void Follow()
	{
		if (string.IsNullOrEmpty(CollectionKeyOrId))
		{
            TopMenuPage<SongMenuPage>.Show();
		}
		else 
		{
			// Any other key, including a 24-digit hex id the route accepts, matches no case and
			// shows nothing.
			switch (CollectionKeyOrId)
			{
			case "user":
			case "my":
				ShowCollection(CollectionSource.MySongs, "My Songs");
				break;
                
			case "history":
				ShowCollection(CollectionSource.SongsHistory, "History");
                break;
                
			case "discover":
				ShowCollection(CollectionSource.TopSongs, "Discover", true);
				break;
                
			case "favorites":
                ShowCollection(CollectionSource.SongsFavorites, "Favorites");
                break;
			}
		}
	}
}
