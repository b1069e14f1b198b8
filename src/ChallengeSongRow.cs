/*
 * A single song line in a challenge list: it shows the title, artist and difficulty, carries a
 * rank display filled in from outside, and opens the song details page when play is selected.
 */
using UnityEngine.UI;

public class ChallengeSongRow : PagedListRow<Song>
{
    public Song SongData { get; private set; }

    public Text Title;
    public Text Artist;
    public AccumulatingLevelDisplayController Difficulty;
    public RankDisplay RankDisplay;
    public UnityEngine.GameObject Line;

    public void Initialize(Song song, bool line)
    {
        Line.SetActive(line);
        Initialize(song);
    }

    public override void Initialize(Song song)
    {
        // Initializing again with the same song skips the refresh.
        if (this.SongData == song)
        {
            return;
        }
        this.SongData = song;
        Populate();
    }

    private void Populate()
    {
        if (SongData == null)
        {
            return;
        }

        Title.text = SongData.Title;
        Artist.text = SongData.Artist;
        Difficulty.Reset(SongData.Level);
    }

    public void OnPlaySelected()
    {
        SongDetailsMenuBase<SongOverviewMenuPage>.Show(SongData, "Weekly Challenge");
    }
}
