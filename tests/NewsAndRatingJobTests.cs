using System;
using System.IO;
using Xunit;

// What's new as a user reaches it: the Player's start chain and input, the game's server stand-in in-process (its
// seeded news, one with a link), the log of the links the game hands to the device's browser.
[Collection("Engine")]
public class NewsAndRatingJobTests : JobRun
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public NewsAndRatingJobTests()
    {
        Console.SetOut(log);
    }

    public override void Dispose()
    {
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
}
