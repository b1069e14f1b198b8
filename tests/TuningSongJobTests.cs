using Xunit;

// A guitar song in another tuning as a user opens it: the Player's start chain and input, the game's server stand-in
// in-process with its seeded "Drop D" (the low string a tone down in its MusicXML staff tuning), the input device
// playing Player/steps/drop-d-d2.wav (that string at D2, plucked every quarter second).
[Collection("Engine")]
public class TuningSongJobTests : JobRun
{
    // Job: a guitarist finds "Drop D" and plays it: the tuning information asks to tune first (Tune, no Play); the tuner
    // opens in the song's tuning and hears the lowered string in tune, which the game takes as tuned; back, the song
    // plays and both its notes on that string are right.
    [Fact]
    public void ASongInAnotherTuningIsTunedToThenPlayed()
    {
        Onboarded("drew");
        Start("drop-d-d2.wav");
        Do(LogIn("drew", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 30");
        if (MenuPage<SongsGuideMenuPage>.IsTopmost()) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 20");
        Do("type SongsMenuBar.inputField drop\npress SongsMenuBar.OnSearchPhraseChanged drop\npress SongsMenuBar.OnSearchPhraseEndEdit\nframes 60");
        Do("press ContentListRow[Drop D].OnPlaySelected");
        FramesUntil(() => MenuPage<SongOverviewMenuPage>.IsTopmost(), 30);
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<TuningInformationPopup>.IsTopmost());

        TuningInformationPopup popup = MenuPage<TuningInformationPopup>.Instance;
        Assert.Equal("D A D G B E", popup.StringsText.text);
        Assert.True(popup.TuneButton.gameObject.activeSelf);
        Assert.False(popup.PlayButton.gameObject.activeSelf);

        Do("press TuningInformationPopup.OnTunePressed");
        FramesUntil(() => MenuPage<TunerMenuPage>.IsTopmost(), 30);
        Assert.Contains("      displayTitle: text \"DROP D\"\n", Texts("screen")[0]);
        FramesUntil(() => !TunerController.Instance.ShouldTune(), 30);

        Do("key Escape");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());
        Assert.Equal(2, Assert.Single(ScoringHandler.Instance.CurrentSongRecords).TotalCorrectlyPlayedEvents);
        NoException();
    }
}
