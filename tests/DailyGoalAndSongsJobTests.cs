using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The daily goal reached, an older account's activity graph, the top search, a song's details and an own collection
// renamed and deleted, as a user reaches them: the Player's start chain and input, the game's server stand-in in-process
// (its daily goal of ten stars) and, for the song played, the input device playing Player/steps/play-guitar-open-a.wav.
[Collection("Engine")]
public class DailyGoalAndSongsJobTests : JobRun
{
    // Job: a guitarist with eight stars today plays "Open A" right (four stars): the end screen counts twelve of ten,
    // and its back button first congratulates (DailyGoalCongratsPopup with the goal reached once); closing the
    // pop-up goes on where the back button goes (the song's rating page).
    [Fact]
    public void TheDaysStarsReachingTheGoalBringTheCongratulationsBeforeTheEndScreenGoesOn()
    {
        GameServer.User dee = Onboarded("dee");
        server.Store.Scores.Add(new GameServer.Score { UserId = dee.Id, SongId = "guitar-open-e", Points = 900, Stars = 8, Finished = true, Instrument = "guitar", Time = DateTime.UtcNow });
        Start("play-guitar-open-a.wav");
        Do(LogIn("dee", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        OpenSong("Open A");
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());
        FramesUntil(() => DailyGoalManager.HasReachedGoal(DailyGoalType.Stars));

        Do("press SongEndMenuPage.OnBackPressed\nframes 40\nscreen");
        Assert.True(MenuPage<DailyGoalCongratsPopup>.IsTopmost());
        Assert.Contains("    heading: text \"Congratulations! You’ve reached your daily goal\"", output);
        Assert.Contains("    shows: \"12\"", output);
        Do("key Escape\nframes 10");
        Assert.True(MenuPage<RatingMenuPage>.IsTopmost());
    }

    // Job: the seed account "ada", made nine weeks before and active five and six weeks back, pulls her activity graph
    // left: the graph loads the weeks before the four it opened with and shows the last of their days.
    [Fact]
    public void AnOlderAccountsActivityGraphPulledLeftShowsItsOlderWeeks()
    {
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        DateTime today = DateTime.Now.Date;
        DateTime lastOlderDay = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 22);
        Start();
        Do(File.ReadAllText(StepsFile("older-activity.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        Assert.Contains("    shows: \"This week\"", screens[0]);
        Assert.Contains("    shows: \"<b>" + lastOlderDay.ToString("MMM d") + "</b> – <b>" + lastOlderDay.AddDays(1).ToString("MMM d") + "</b>\"", screens[1]);
        NoException();
    }

    // Job: the link to the songs in a singer's range (privaren://songs/voiceDiscover, which the voice home offers)
    // opens the top search page; a phrase typed there lists the songs the server finds for it.
    [Fact]
    public void TheVoiceDiscoverLinkOpensTheTopSearchWhichFindsSongsByAPhrase()
    {
        Onboarded("dora");
        string search = "type SearchInputField.inputField open\npress SearchInputField.OnSearchPhraseChanged open\npress SearchInputField.OnSearchPhraseEndEdit";
        List<string> found = Run("dora", "link privaren://songs/voiceDiscover\nframes 30\n" + search + "\nframes 60\nscreen")[0];
        Assert.Equal("TopSearchMenuPage", Top(found));
        Assert.Subset(new HashSet<string>(found), new HashSet<string> { "    shows: \"Open A\"", "    shows: \"Open E\"" });
    }

    // Job: a song's overview, its details button: the song's details page (its title, the tabs and leaderboards, not
    // the overview's own tab); back: the overview again.
    [Fact]
    public void TheOverviewsDetailsButtonOpensTheSongsDetails()
    {
        Onboarded("dex");
        Start();
        Do(LogIn("dex"));
        CloseNews();
        OpenSong("Open A");
        Do("press SongOverview.OnDetailsClicked\nframes 30\nscreen");
        List<string> details = Screens().Last();
        Assert.Equal("SongDetailsMenuPage", Top(details));
        Assert.Contains("    Title: text \"OPEN A\"", details);
        Assert.Contains("    shows: \"Leaderboards\"", details);
        Assert.DoesNotContain("    shows: \"Overview\"", details);
        Do("key Escape\nframes 20");
        Assert.True(MenuPage<SongOverviewMenuPage>.IsTopmost());
    }

    // The player's own collection "Warm-ups"; logged in: the My tab, the collection, its menu (CollectionContextPopup).
    void OpenOwnCollectionsMenu()
    {
        GameServer.User col = Onboarded("col");
        server.Store.Collections.Add(new GameServer.Collection { Id = "5eed0000000000000000c011", Title = "Warm-ups", Description = "The open strings", Instrument = "guitar", Owner = col.Id, Public = true, Created = DateTime.UtcNow, Items = { "guitar-open-e" } });
        Start();
        Do(LogIn("col"));
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 30");
        if (MenuPage<SongsGuideMenuPage>.Visible.Value) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 20");
        Do("press SongsMenuBar.OnSongPageToggle\nframes 90\npress CollectionGridItem[Warm-ups].button");
        FramesUntil(() => MenuPage<CollectionMenuPage>.IsTopmost());
        Do("press CollectionMenuPage.OnMoreClicked\nframes 20");
    }

    // Job: the player's own collection, its menu: delete, "No" keeps it; delete, "Yes": the server deletes it, the
    // collection page closes and the My tab no longer lists it.
    [Fact]
    public void AnOwnCollectionIsDeletedFromItsMenuOnlyWhenConfirmed()
    {
        OpenOwnCollectionsMenu();
        Do("press CollectionContextPopup.OnDeleteClicked\nframes 10\npress GenericChoicePopup.OnButtonClicked 1\nframes 20");
        Assert.True(MenuPage<CollectionContextPopup>.IsTopmost());
        Assert.Contains(server.Store.Collections, c => c.Title == "Warm-ups");
        Do("press CollectionContextPopup.OnDeleteClicked\nframes 10\npress GenericChoicePopup.OnButtonClicked 0");
        FramesUntil(() => MenuPage<SongMenuPage>.IsTopmost());
        Assert.DoesNotContain(server.Store.Collections, c => c.Title == "Warm-ups");
        Do("frames 60\nscreen");
        List<string> my = Screens().Last();
        Assert.Contains("    shows: \"My Collections\"", my);
        Assert.DoesNotContain("    shows: \"Warm-ups\"", my);
    }

    // Job: the player's own collection renamed from its menu (EditCollectionPage): when the success note's OK closes,
    // the My tab lists it by its new name alone.
    [Fact]
    public void ARenamedCollectionIsListedByItsNewName()
    {
        OpenOwnCollectionsMenu();
        Do("press CollectionContextPopup.OnRenameClicked\nframes 20\ntype EditCollectionPage.nameInput Daily warm-ups\npress EditCollectionPage.OnSaveButtonClicked");
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost());
        Do("press GenericChoicePopup.OnButtonClicked 0\nframes 60\nscreen");
        List<string> my = Screens().Last();
        Assert.Contains("    shows: \"Daily warm-ups\"", my);
        Assert.DoesNotContain("    shows: \"Warm-ups\"", my);
        Assert.DoesNotContain("Coroutine couldn't be started", errors.ToString());
        NoException();
    }
}
