using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// Home, songs, collections, search and the social screens as a user reaches them from the menu bar: the game started
// as the Player starts it, the input through the Player's commands, the game's server stand-in in-process.
[Collection("Engine")]
public class BrowseJobTests : JobRun
{
    // The screen's lines of one open page (its name line left out).
    static List<string> Page(List<string> screen, string page)
    {
        return screen.SkipWhile(l => l.Trim() != page).Skip(1).TakeWhile(l => l.StartsWith("    ")).Select(l => l.Trim()).ToList();
    }

    // Job: the songs' home tab shows the guitar's collections; a collection shows its songs; a song goes into a new
    // collection of the player's, which the form refuses without a name and a description, and the "My" tab shows.
    [Fact]
    public void ACollectionIsBrowsedAndASongPutIntoANewOne()
    {
        GameServer.User sam = Onboarded("sam");
        List<List<string>> screens = Run(LogIn("sam") + @"
press TopMenuButton[Songs].OnClicked
frames 30
screen
press CollectionGridItem[Start here].button
frames 30
screen
press ContentListRow[Open E].OnMoreSelected
frames 40
press SongContextPopup.OnAddToCollectionClicked
frames 30
press CollectionGridItem.EnterCollection
frames 10
press EditCollectionPage.OnSaveButtonClicked
screen
type EditCollectionPage.nameInput Warm-ups
type EditCollectionPage.descriptionInput The open strings
press EditCollectionPage.OnSaveButtonClicked
frames 30
press GenericChoicePopup.OnButtonClicked 0
press SongsMenuBar.OnSongPageToggle
frames 40
screen");
        Assert.Equal(new[] { "shows: \"Guitar\"", "shows: \"Start here\"", "shows: \"Rock\"", "shows: \"Pop\"" }, Page(screens[0], "SongMenuPage"));
        Assert.Contains("shows: \"Open A\"", Page(screens[1], "CollectionMenuPage"));
        Assert.Contains("shows: \"Open E\"", Page(screens[1], "CollectionMenuPage"));
        Assert.Contains("shows: \"Name missing\"", Page(screens[2], "EditCollectionPage"));
        Assert.Contains("shows: \"Description missing\"", Page(screens[2], "EditCollectionPage"));
        GameServer.Collection made = server.Store.Collections.Single(c => c.Owner == sam.Id);
        Assert.Equal("Warm-ups", made.Title);
        Assert.Equal(new[] { "guitar-open-e" }, made.Items);
        Assert.Contains("shows: \"Warm-ups\"", Page(screens[3], "SongMenuPage"));
    }

    // Rule: the collection choice shown again while it is up lists the player's collections once.
    [Fact]
    public void TheCollectionChoiceShownAgainListsTheCollectionsOnce()
    {
        GameServer.User sam = Onboarded("sam");
        server.Store.Collections.Add(new GameServer.Collection { Id = "5eed0000000000000000c011", Title = "Warm-ups", Description = "The open strings", Instrument = "guitar", Owner = sam.Id, Public = true, Created = DateTime.UtcNow, Items = { "guitar-open-e" } });
        Run("sam", "press TopMenuButton[Songs].OnClicked\nframes 30");
        SelectCollectionPage.Show("Add to collection", "Add song");
        Do("frames 30");
        SelectCollectionPage.Show("Add to collection", "Add song");
        Do("frames 30\nscreen");
        List<string> screen = Screens().Last();

        Assert.Single(Page(screen, "SelectCollectionPage"), line => line == "shows: \"Warm-ups\"");
    }

    // Job: the search finds the songs and collections holding the phrase; the filter keeps the syllabus's songs; a
    // phrase no song holds shows the no-results note with the phrase and the filter still on.
    [Fact]
    public void SongsAreFoundByAPhraseAndFiltered()
    {
        Onboarded("sue");
        List<List<string>> screens = Run(LogIn("sue") + @"
press TopMenuButton[Songs].OnClicked
frames 20
type SongsMenuBar.inputField open
press SongsMenuBar.OnSearchPhraseChanged open
press SongsMenuBar.OnSearchPhraseEndEdit
frames 30
screen
press SongsMenuBar.ShowFilters
press FilterOptionButton[In syllabus].HandleClick
key Escape
frames 30
screen
type SongsMenuBar.inputField zzz
press SongsMenuBar.OnSearchPhraseChanged zzz
press SongsMenuBar.OnSearchPhraseEndEdit
frames 30
screen");
        int songs = server.Store.Songs.Count(s => s.Instrument == "guitar" && s.Public && s.Title.Contains("Open"));
        int collections = server.Store.Collections.Count(c => c.Instrument == "guitar" && c.Public
            && (c.Title + " " + c.Description).IndexOf("open", StringComparison.OrdinalIgnoreCase) >= 0);
        Assert.Contains("shows: \"Found " + collections + " collections, " + songs + " songs\"", Page(screens[0], "SongMenuPage"));
        Assert.Contains("shows: \"Found " + collections + " collections, 2 songs\"", Page(screens[1], "SongMenuPage"));
        Assert.Equal(new[] { "shows: \"’zzz’ and the filters you selected\"" }, Page(screens[2], "SongMenuPage"));
    }

    // Job: a player finds another by name (a name no one has first), follows her and sees her among those he follows;
    // the server keeps the follow.
    [Fact]
    public void APlayerFindsAnotherAndFollowsHer()
    {
        GameServer.User ann = Onboarded("ann");
        GameServer.User bo = Onboarded("bo");
        List<List<string>> screens = Run(LogIn("bo") + @"
press MenuBar.ProfileButton.OnClicked
press MenuButton.OnClicked
frames 20
type FriendSearchMenuPage.InputField nobody
press FriendSearchMenuPage.OnSearchPressed
frames 30
screen
type FriendSearchMenuPage.InputField ann
press FriendSearchMenuPage.OnSearchPressed
frames 30
press FriendListRow[ann].OnFollowToggled
press BottomMenuButton[Following].OnClicked
frames 30
screen");
        Assert.Contains("shows: \"’nobody’\"", Page(screens[0], "FriendSearchMenuPage"));
        Assert.Contains(ann.Id, bo.Following);
        Assert.Contains("shows: \"ann\"", Page(screens[1], "FollowingMenuPage"));
    }

    // Job: with the daily lesson on for the account (a feature the server toggles), the menu bar leads with Home: the
    // home page greets the player with the day's lesson and its links; the news page lists what's new.
    [Fact]
    public void TheHomePageAndWhatsNewShow()
    {
        Onboarded("hal").DisabledFeatures.Add("enable_daily_lesson");
        List<List<string>> screens = Run(LogIn("hal") + @"
press TopMenuButton[Home].OnClicked
frames 20
screen
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Support].OnClicked
press SupportMenuPage.ShowNewFeatures
frames 30
screen");
        List<string> home = Page(screens[0], "HomeMenuPage");
        Assert.Contains("HeadlineText: text \"Hi hal!\nHere’s your personalized lesson for today.\"", string.Join("\n", home));
        Assert.Contains("MainActionText: text \"Start your daily lesson\"", home);
        Assert.Contains("shows: \"Go to your\nsong history\"", string.Join("\n", home));
        List<string> news = Page(screens[1], "NewsMenuPage");
        Assert.Contains("shows: \"YOUR OWN COLLECTIONS\"", news);
        Assert.Contains("shows: \"SING ALONG\"", news);
    }
}
