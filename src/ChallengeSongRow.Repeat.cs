/*
 * Row showing a challenge song's title, artist and difficulty, with an optional separator line and
 * a play action labelled as a weekly challenge.
 */
using UnityEngine.UI;
using UnityEngine;


public class ChallengeSongRow : PagedListRow<Song>
{
    public Song SongData { get; private set; }
    public Text Title;
    public Text Artist;
    public AccumulatingLevelDisplayController Difficulty;
    public RankDisplay RankDisplay;
    public GameObject Line;

    public void Initialize(Song song, bool showLine)
    {
        Line.SetActive(showLine);
        Initialize(song);
    }

    public override void Initialize(Song song)
    {
        // Passing the same song again skips repopulating, although the overload above has already
        // set the line.
        if (SongData == song)
        {
            return;
        }

        SongData = song;
        Populate();
    }

    void Populate()
    {
        if (SongData == null)
        {
            return;
        }

        Title.text = SongData.Title;
        Artist.text = SongData.Artist;
        Difficulty.Reset(SongData.Level, true);
    }

    public void OnPlaySelected()
    {
        GuitarConnectedSongSelection.SonglistPlay(SongData, "Weekly Challenge", false);
    }
}
