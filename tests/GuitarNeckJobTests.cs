using Xunit;

// A song whose score shows the guitar neck, played as a user plays it: the Player's start chain and input, the game's
// server stand-in in-process ("Neck Map" of the Pop collection, its MusicXML holding the direction
// "0 /showimage guitar_neck" at its first note, "0 /showimage near_far_arrow" at its second) and the input playing
// Player/steps/play-guitar-open-a.wav.
[Collection("Engine")]
public class GuitarNeckJobTests : JobRun
{
    // Job: the score's annotations reach the gameplay's annotation processors, which show the guitar neck popup at
    // the first note and the near/far string arrow at the second, while the song plays.
    [Fact]
    public void ASongsAnnotationsShowTheGuitarNeckAndTheStringArrowWhileItPlays()
    {
        Onboarded("nia");
        Start("play-guitar-open-a.wav");
        Do(LogIn("nia", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 60");
        if (MenuPage<SongsGuideMenuPage>.IsTopmost()) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 30");
        Do("press CollectionGridItem[Pop].button");
        FramesUntil(() => MenuPage<CollectionMenuPage>.IsTopmost());
        Do("frames 30\npress ContentListRow[Neck Map].OnPlaySelected");
        FramesUntil(() => MenuPage<SongOverviewMenuPage>.IsTopmost());
        Do("press SongOverview.OnPlayClicked");

        FramesUntil(() => MenuPage<GuitarNeckPopup>.Visible.Value);
        Assert.Contains("  GuitarNeckPopup", Texts("screen")[0].Split('\n'));
        FramesUntil(() => MenuPage<StringNearFarArrowPopup>.Visible.Value, 10);
        Assert.Contains("  StringNearFarArrowPopup", Texts("screen")[0].Split('\n'));
        Assert.False(MenuPage<SongEndMenuPage>.IsTopmost());
    }
}
