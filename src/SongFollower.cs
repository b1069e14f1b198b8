/// <summary>
/// Opens the song menu or the voice song search, or loads and plays one song by id, keeping it for
/// replay after a switch.
/// </summary>
public class SongFollower : Follower
{
    /// <summary>
    /// Play source handed to TryPlaySong; routes supply one parameter, leaving it null.
    /// </summary>
    private readonly string source;

    public SongFollower()
    {
    }

    public SongFollower(string songIdOrFilter) : this(songIdOrFilter, null)
    {
    }

    public SongFollower(string songIdOrFilter, string source)
    {
        SongIdOrFilter = songIdOrFilter;
        this.source = source;
    }

    public string SongIdOrFilter { get; private set; }
    public Song Song { get; private set; }

    public override void Follow()
    {
        if (string.IsNullOrEmpty(SongIdOrFilter))
        {
            TopMenuPage<SongMenuPage>.Show();
        }
        else 
        {
            switch (SongIdOrFilter)
            {
                case "voiceDiscover":
	                TopSearchMenuPage.ShowVoiceSongs();
                    break;

                default:
	                LoadSong(SongIdOrFilter);
                    break;
            }
        }
    }

    protected override void OnGetSongFinished(Song song)
    {
	    TryPlaySong(song, source);
        // Set after TryPlaySong so ResumeSong can replay it once a pending switch completes.
        Song = song;
    }
}
