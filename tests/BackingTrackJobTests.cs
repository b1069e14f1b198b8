using System.Collections.Generic;
using Xunit;

// A new song's backing track as a user gives it (Player/steps/backing-track.txt): the game started as the Player starts
// it, the user's input through the Player's commands, the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class BackingTrackJobTests : JobRun
{
    // Job: the editor's backing-track options open the link page; no link is refused by its check, the link of a song's
    // audio on the server becomes the song's backing track (its length read from the audio), and the chord analysis the
    // server does not serve is reported. "Detect chords" reaches the editor: it asks first, then waits for the analysis.
    [Fact]
    public void ALinkedBackingTrackIsLoadedIntoANewSong()
    {
        Onboarded("tracy", email: "track@example.com");
        Start();
        Do(LogIn("track@example.com"));
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 60");
        if (MenuPage<SongsGuideMenuPage>.Visible.Value) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 10");
        Do(@"press SongsMenuBar.OnAddSongClick
frames 10
press CreateContentMenuPage.OnCreateNewSongClicked
frames 20
tap EditorTopBar.backingTrackOptionsButton
frames 10
tap BackingTrackPopup.editBackingTrackButton
frames 10
screen
press BackingTrackMenuPage.HandleSubmitUrlButtonOnClick
frames 10
screen
key Escape
frames 10
type BackingTrackMenuPage.SubmitBackgroundTrackUrlField " + server.Address + @"/songs/audio/ogg/guitar-open-a
press BackingTrackMenuPage.HandleSubmitUrlButtonOnClick
frames 120
screen
key Escape
frames 20
tap EditorTopBar.backingTrackOptionsButton
frames 10
tap BackingTrackPopup.transcribeButton
frames 30
screen
press GenericChoicePopup.OnButtonClicked 0
frames 60
screen");
        List<List<string>> screens = Screens();

        Assert.Equal("BackingTrackMenuPage", Top(screens[0]));
        Assert.Contains("    Message: text \"Invalid URL\"", screens[1]);
        Assert.Contains("    Message: text \"Failed to analyze audio. Some of the SongCreator features are not available.\"", screens[2]);
        Assert.Contains("    backingTrackHelperButton: button not active", screens[2]);
        Assert.Equal(1.0, EditorUICanvas.CurrentBackingTrack.Duration.TotalSeconds, 2);
        Assert.Contains("    title: text \"Detect chords\"", screens[3]);
        Assert.Contains("    LoadingText: text \"Processing...\"", screens[4]);
        NoException();
    }
}
