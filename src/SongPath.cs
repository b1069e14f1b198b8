/*
 * Opens songs from a link. With no value it shows the songs menu, and "voiceDiscover" shows the
 * voice song search. Any other value is loaded as a song ID and played through the base-class
 * checks for privacy and instrument. The loaded song is kept in Song, so a base-class instrument
 * switch can resume playing it later.
 */
using System;

public class SongPath : DeepLinkPath
{
    private readonly string entrancePoint;

    public SongPath() { }
    public SongPath(string songIdOrFilter) : this(songIdOrFilter, null) { }
    public SongPath(string songIdOrFilter, string entrancePoint)
    {
        SongIdOrFilter = songIdOrFilter;
        this.entrancePoint = entrancePoint;
    }

    public string SongIdOrFilter { get; private set; }

    public Song Song { get; private set; }

    public override void Follow(string origin)
    {
        if (String.IsNullOrEmpty(SongIdOrFilter))
        {
            // Show songs (collections) all menu.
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
        TryPlaySong(song, entrancePoint);

        Song = song;
    }
}
