/*
 * A song list row that shows the title and, when clicked, passes its song action to the open
 * interactive video page.
 */
using UnityEngine.UI;

public class InteractiveVideoSongPooledRow : PagedListRow<SongEntryData>
{
    public Text TitleLabel;
    public Button TitleButton;

    private SongEntryData songData;

    public override void Initialize(SongEntryData data)
    {
        this.TitleLabel.text = data.SongTitle;
        this.songData = data;
    }

    public void SongButtonWasClicked()
    {
        var songAction = this.songData.SongAction;

        if (songAction == null || songAction.Length == 0)
        {
            // With no stored action, one is built from id and part: id "abc" with part 2 gives
            // "[song]:abc:2", which starts that part with no reaction videos.
            songAction = string.Format("[song]:{0}:{1}", this.songData.SongId, this.songData.SongPart);
        }

        InteractiveVideoMenuPage.Instance.ProcessAction(songAction);
    }
}
