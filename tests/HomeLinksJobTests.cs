using System.Collections.Generic;
using Xunit;

// The home screens' links as a user taps them: the game started as the Player starts it, the input through the Player's
// commands, the game's server stand-in in-process. The remote switch of the daily lesson (a home link opens the home
// of the instrument) is set as the game's variables menu sets it and cleared after each test.
[Collection("Engine")]
public class HomeLinksJobTests : JobRun
{
    public override void Dispose()
    {
        base.Dispose();
        VariableDeclarations.Reset();
    }

    // Job: the home's "Play your favorite songs": the songs page on its My tab with the tab's own list (not the All
    // tab's collections); its Favorites lists the player's favourite song.
    [Fact]
    public void TheHomesFavouritesLinkOpensTheMyTabWithTheFavourites()
    {
        Onboarded("fay").DisabledFeatures.Add("enable_daily_lesson");
        server.Store.FindByEmailOrUsername("fay").Favorites.Add("guitar-open-a");
        Run("fay", "press TopMenuButton[Home].OnClicked\nframes 30\npress HomeSmartLinkView[Play your favorite songs].Button\nframes 90");
        // The songs tour, asked on the first visit: no.
        if (MenuPage<SongsGuideMenuPage>.Visible.Value) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 10");
        Do("screen\npress CollectionGridItem[Favorites].button\nframes 60\nscreen");
        List<List<string>> screens = Screens();
        Assert.Equal("SongMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"My Collections\"", screens[0]);
        Assert.DoesNotContain("    shows: \"Start here\"", screens[0]);
        Assert.Equal("CollectionMenuPage", Top(screens[1]));
        Assert.Contains("    shows: \"Open A\"", screens[1]);
        NoException();
    }

    // Job: the voice's home (a home link on the voice, the daily lesson on): its "Discover songs in your range" opens
    // the top search of the songs in a singer's range.
    [Fact]
    public void TheVoiceHomesDiscoverLinkOpensTheVoiceRangeSearch()
    {
        VariableDeclarations.Retention.DailyLesson.SetValueOverride(true);
        Onboarded("vic", instrument: "voice");
        List<List<string>> screens = Run("vic", @"link privaren://home
frames 60
press HomeSmartLinkView[Discover songs in your range].Button
frames 30
screen");
        Assert.Equal("TopSearchMenuPage", Top(screens[0]));
        NoException();
    }
}
