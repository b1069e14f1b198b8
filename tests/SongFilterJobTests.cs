using System.Collections.Generic;
using Xunit;

// The song filter as a user sets it (Player/steps/song-filter.txt): the game started as the Player starts it, the user's
// input through the Player's commands, the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class SongFilterJobTests : JobRun
{
    // Job: the songs found for "open" narrow by the level range's handles (2 to 2: the level-2 song) and widen again;
    // the third star keeps the songs rated 3 or more on average (Open A, rated 4).
    [Fact]
    public void TheSongsFoundNarrowByTheFilters()
    {
        Onboarded("lev");
        server.Store.Ratings.Add(new GameServer.Rating { UserId = "someone", Type = "song", TargetId = "guitar-open-a", Value = 4 });
        List<List<string>> screens = Run("lev", @"press TopMenuButton[Songs].OnClicked
frames 30
type SongsMenuBar.inputField open
press SongsMenuBar.OnSearchPhraseChanged open
press SongsMenuBar.OnSearchPhraseEndEdit
frames 30
press SongsMenuBar.ShowFilters
frames 10
slide SongFilterMenuPage.levelFilter 2 2
screen
key Escape
frames 30
screen
press SongsMenuBar.ShowFilters
frames 10
slide SongFilterMenuPage.levelFilter 1 2
key Escape
frames 30
screen
press SongsMenuBar.ShowFilters
frames 10
press RatingFilters.OnLevelSelect ratingButtons[2]
screen
key Escape
frames 30
screen");
        Assert.Contains("    levelFilter (MinMaxSlider): range 2 to 2", screens[0]);
        Assert.Contains("    shows: \"Found 3 collections, 1 songs\"", screens[1]);
        Assert.Contains("    shows: \"Open E\"", screens[1]);
        Assert.Contains("    shows: \"Found 3 collections, 3 songs\"", screens[2]);
        Assert.Contains("    shows: \"3 stars or more\"", screens[3]);
        Assert.Contains("    shows: \"Found 3 collections, 1 songs\"", screens[4]);
        Assert.Contains("    shows: \"Open A\"", screens[4]);
        NoException();
    }
}
