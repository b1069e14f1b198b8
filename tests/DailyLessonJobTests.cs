using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The daily lesson from its start to its end as a user takes it: the Player's start chain and input, the game's server
// stand-in in-process with the lesson on, a new singer, the server's own "Sing A" audio as the microphone's input.
[Collection("Engine")]
public class DailyLessonJobTests : JobRun
{
    public DailyLessonJobTests()
    {
        Start("../../stubs/GameServer/data/audio/voice-sing-a.wav");
    }

    // Job: the quick lesson's Learn stage brings the voice's song task; the song sung passes it, the stage has no task
    // left and concludes, the lesson ends (its notes and hit rate; the server marks it completed), its rating, then
    // the reminder question: the reminder chosen is scheduled and the lesson page closes.
    [Fact]
    public void TheQuickLessonEndsWithItsRatingAndAReminder()
    {
        server.Store.Settings["disabled_features"] = new JsonArray("enable_daily_lesson");
        SignUpAndChoose("dle", "secret12", "Voice");
        Texts("frames 20");
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Texts("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<SyllabusMenuPage>.IsTopmost() || MenuPage<NewsMenuPage>.IsTopmost(), 80);
        Texts("frames 20");
        CloseNews();
        Texts("press TopMenuButton[Home].OnClicked\nframes 20\npress HomeMenuPage.MainActionButton\nframes 20\n"
            + "press DailyLessonExtentToggleButton[Quick].OnClicked\nframes 20");
        FramesUntil(() => MenuPage<DailyLessonStageMenuPage>.IsTopmost(), 80);
        Texts("frames 90\npress TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost(), 120);
        var screens = Texts("frames 10\npress SongEndMenuPage.TryExecuteSuggestedAction ContinueDailyLesson\nframes 20\nscreen");
        FramesUntil(() => MenuPage<DailyLessonMenuPage>.Instance.ActionButton.gameObject.activeInHierarchy, 30);
        screens.AddRange(Texts("frames 10\nscreen\npress DailyLessonMenuPage.ActionButton\nframes 60\nscreen\npress DailyLessonMenuPage.ActionButton\nframes 60\nscreen"));
        // The reminder goes to the notification stand-in, which logs it.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            screens.AddRange(Texts("press DailyLessonSchedulingToggleButton[Tomorrow].OnClicked\npress DailyLessonMenuPage.ActionButton\nframes 30\nscreen"));
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Contains("shows: \"Learn finished. Keep it up!\"", screens[0]);
        Assert.Contains("ActionButtonLabel: text \"Continue\"\n    shows: \"1 notes\n50% hit rate\"", screens[1]);
        Assert.Equal("completed", (string)server.Store.FindUser(server.Store.Users.Single(u => u.Username == "dle").Id).DailyLesson["status"]);
        Assert.Contains("shows: \"Rate the daily lesson\"", screens[2]);
        Assert.Contains("Heading: text \"SCHEDULE A REMINDER\"", screens[3]);
        Assert.Contains("Pushwoosh: local notification \"Time to play your daily lesson!\" due in 86400 s", log.ToString());
        Assert.DoesNotContain("DailyLessonMenuPage", screens[4]);
        Assert.Contains("You’ve completed your daily lesson.", screens[4]);
    }
}
