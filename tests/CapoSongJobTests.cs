using Xunit;

// A guitar song with a capo as a user opens it: the Player's start chain and input, the game's server stand-in
// in-process with its seeded "Capo Two" (a capo on the second fret in its MusicXML staff details), the input device
// playing Player/steps/capo-b2.wav (the A string with the capo, B2, plucked in time with the song's two notes).
[Collection("Engine")]
public class CapoSongJobTests : JobRun
{
    // Job: a guitarist opens "Capo Two" from the Songs tab's Pop collection and plays it: before it plays, the tuning
    // information tells of the capo the score asks for (standard tuning, so no tuning is asked); play goes on, and the
    // A string played with the capo is judged right.
    [Fact]
    public void ASongWithACapoTellsWhereToPutTheCapoBeforeItPlays()
    {
        Onboarded("cato");
        Start("capo-b2.wav");
        Do(LogIn("cato", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 30");
        if (MenuPage<SongsGuideMenuPage>.IsTopmost()) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 20");
        Do("press CollectionGridItem[Pop].button");
        FramesUntil(() => MenuPage<CollectionMenuPage>.IsTopmost(), 30);
        Do("frames 20\npress ContentListRow[Capo Two].OnPlaySelected");
        FramesUntil(() => MenuPage<SongOverviewMenuPage>.IsTopmost(), 30);
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<TuningInformationPopup>.IsTopmost());

        TuningInformationPopup popup = MenuPage<TuningInformationPopup>.Instance;
        Assert.Equal("This song uses a capo", popup.TitleText.text);
        Assert.Equal("CAPO ON 2ND FRET", popup.CapoFretText.text);
        Assert.Equal("Standard tuning", popup.StringsText.text);
        Assert.False(popup.TuneButton.gameObject.activeSelf);
        Assert.False(MainGameplayController.Instance.InMainGamePlay);

        Do("press TuningInformationPopup.OnPlayPressed");
        FramesUntil(() => MainGameplayController.Instance.InMainGamePlay, 30);
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());
        Assert.Equal(2, Assert.Single(ScoringHandler.Instance.CurrentSongRecords).TotalCorrectlyPlayedEvents);
    }
}
