using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// What's new and the app's rating question as a user reaches them: the Player's start chain and input, the game's
// server stand-in in-process (its seeded news, one with a link; the feedback it keeps), the log of the links the game
// hands to the device's browser or store.
[Collection("Engine")]
public class NewsAndRatingJobTests : JobRun
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public NewsAndRatingJobTests()
    {
        Console.SetOut(log);
        // The rating question comes unless the app was rated on this device (kept in PlayerPrefs) or the question was
        // closed earlier in this process.
        PlayerPrefs.DeleteKey("RateGateCompleted");
        typeof(RateGate).GetField("abortedThisRun", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    public override void Dispose()
    {
        PlayerPrefs.DeleteKey("RateGateCompleted");
        Console.SetOut(console);
        base.Dispose();
    }

    // Job: what's new (Settings, Support, What's new); a tap on the item with a link opens it in the device's browser.
    [Fact]
    public void ANewsItemsTapOpensItsLink()
    {
        Onboarded("newt");
        Run("newt", "press TopMenuButton[Settings].OnClicked\npress BottomMenuButton[Support].OnClicked\npress SupportMenuPage.ShowNewFeatures");
        FramesUntil(() => MenuPage<NewsMenuPage>.IsTopmost());
        Do("press NewsItemView[SING ALONG].OnClick");

        Assert.Contains("Application.OpenURL: https://privaren.example/news/sing-along", log.ToString());
        NoException();
    }

    // Job: after a song the app's rating question takes a smiley as a tap on it does: a low score opens the feedback
    // form, whose feedback the server keeps; back to the question, a high score opens the store's page.
    [Fact]
    public void TheAppsRatingTakesASmileyTheLowToFeedbackTheHighToTheStore()
    {
        GameServer.User rae = Onboarded("rae");
        Start("play-guitar-open-a.wav");
        Do(LogIn("rae", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        OpenSong("Open A");
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());
        Do("press SongEndMenuPage.OnBackPressed\nframes 30\nkey Escape");
        FramesUntil(() => MenuPage<RateGateMenu>.IsTopmost(), 10);
        RateGateMenu gate = MenuPage<RateGateMenu>.Instance;

        Do("press RateGateMenu.OnSmileyClicked Star2\nframes 30");
        Assert.Equal(1f, gate.giveFeedbackView.alpha);
        Do("type RateGateMenu.feedbackInput Too soon\npress RateGateMenu.OnSubmitFeedbackClicked\nframes 60");
        Assert.Equal("Too soon", (string)Assert.Single(rae.Feedback)["feedback"]);

        Do("key Escape\nframes 30\nkey Escape\nframes 30\npress RateGateMenu.OnSmileyClicked Star5\nframes 30");
        Assert.Equal(1f, gate.giveRatingView.alpha);
        Do("press RateGateMenu.OnRateTheAppClicked");
        Assert.Contains("Application.OpenURL: market://details?id=com.privaren.privaren", log.ToString());
        NoException();
    }
}
