using System.Linq;
using Xunit;

// The interactive video lesson as a user reaches it: the Player's start chain and input, the game's server stand-in
// in-process with its seed (the voice's "Voice lessons" mission), a new account signed up through the pages.
[Collection("Engine")]
public class VideoLessonJobTests : JobRun
{
    public VideoLessonJobTests()
    {
        Start();
    }

    // Job: the lesson's video plays; its options come at their time (an option tapped before has no button), the video
    // pausing there; the training plan option opens the plan, whose next lesson finishes the task and the lesson.
    [Fact]
    public void TheLessonsOptionsComeAtTheirTimeAndLeadToTheTrainingPlan()
    {
        SignUpAndChoose("lesson", "secret12", "Voice");
        Texts("frames 20");
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Texts("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<SyllabusMenuPage>.IsTopmost() || MenuPage<NewsMenuPage>.IsTopmost(), 80);
        Texts("frames 10");
        if (MenuPage<NewsMenuPage>.IsTopmost()) Texts("key Escape\nframes 5");
        Texts("press MissionView[Voice lessons].OnClicked\nframes 30\npress GuidedMissionTaskView[Voice lesson].OnClicked\nframes 5");

        Texts("tap Button[My training plan]");
        Assert.Contains("no active Button showing \"My training plan\"", output);
        string options = Texts("frames 40\nscreen").Single();
        Assert.Contains("voice-lesson-intro.mp4\" at 0.5 s, paused", options);
        Assert.Contains("shows: \"My training plan\"", options);

        Texts("tap Button[My training plan]\nframes 10");
        Assert.True(MenuPage<TrainingPlanMenuPage>.IsTopmost());
        Texts("press TrainingPlanMenuPage.NextLessonWasSelected\nframes 30");
        Assert.True(MenuPage<GuidedMissionMenuPage>.IsTopmost());
        Assert.True(Syllabi.CurrentSyllabus.Missions.Values.SelectMany(m => m.Tasks).Single(t => t.Id == "task-voice-lesson-video").IsCompleted);
    }
}
