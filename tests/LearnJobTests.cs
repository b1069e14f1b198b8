using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The learning jobs as a user reaches them: the Player's start chain and input, the game's server stand-in in-process
// with its seed (the syllabi, the weekly challenge, the workouts), a new account signed up through the pages, a sung A3
// as the microphone's input.
[Collection("Engine")]
public class LearnJobTests : JobRun
{
    // The microphone's input: a sung A3 (the steps' sing-a.wav), from when the game first listens.
    public LearnJobTests()
    {
        Start("sing-a.wav");
    }

    // Signs up, chooses the instrument (no notifications; a guitarist is a newbie who skips tuning) and waits for the
    // course map under the menu bar, the news page closed.
    void SignUp(string name, string instrument)
    {
        if (instrument == "Guitar")
        {
            SignUpOnPages(name, "secret12", "Guitar");
            Texts("press OnboardingSkillsMenuPage.SetSkillLevel Newbie");
            FramesUntil(() => MenuPage<TunerIntroMenuPage>.IsTopmost(), 80);
            Texts("press TunerIntroMenuPage.OnSkipClicked");
        }
        else
        {
            SignUpAndChoose(name, "secret12", instrument);
            Texts("frames 20");
            if (MenuPage<GenericChoicePopup>.IsTopmost()) Texts("press GenericChoicePopup.OnButtonClicked 1");
        }
        FramesUntil(() => MenuPage<SyllabusMenuPage>.IsTopmost() || MenuPage<NewsMenuPage>.IsTopmost(), 80);
        Texts("frames 20");
        if (MenuPage<NewsMenuPage>.IsTopmost()) Texts("key Escape\nframes 5");
    }

    // Job: the course map shows the guitar's missions; a locked one opens nothing; the workouts list the guitar's
    // workout collection, and it lists its songs.
    [Fact]
    public void TheCourseMapAndTheWorkoutsShowTheSyllabus()
    {
        SignUp("syl", "Guitar");
        List<string> screens = Texts(@"screen
press MissionView[First notes].OnClicked
frames 10
screen
press BottomMenuButton[Workouts].OnClicked
frames 40
screen
press CollectionGridItem[Open string warm-up].button
frames 40
screen");

        Assert.Contains("  SyllabusMenuPage\n    shows: \"Welcome\"\n    shows: \"First notes\"\n", screens[0]);
        Assert.Contains("  SyllabusMenuPage\n", screens[1]);
        Assert.DoesNotContain("GuidedMissionMenuPage\n", screens[1]);
        Assert.Contains("  WorkoutsMenuPage\n    NoContentView: not active\n", screens[2]);
        Assert.Contains("shows: \"Open string warm-up\"", screens[2]);
        Assert.Contains("  CollectionMenuPage\n", screens[3]);
        Assert.Contains("shows: \"Open E\"", screens[3]);
        Assert.Contains("shows: \"Open A\"", screens[3]);
    }

    // Job: the voice's workout collection lists its song and a syllabus task; the task opens its page, where the copy
    // shown outside its mission stays locked; a mission opened afterwards shows its page.
    [Fact]
    public void AWorkoutListsASongAndATask()
    {
        SignUp("wo", "Voice");
        List<string> screens = Texts(@"press BottomMenuButton[Workouts].OnClicked
frames 40
press CollectionGridItem[Ear workout].button
frames 40
screen
press ContentListRow[Find the note].OnPlaySelected
frames 30
press TaskUI.OnPlayClicked
frames 10
screen");

        Assert.Contains("shows: \"Sing A\"", screens[0]);
        Assert.Contains("shows: \"Find the note\"", screens[0]);
        Assert.Contains("  TaskMenuPage\n    Title: text \"Find the note\"\n    shows: \"Find the notes of the C major chord\"\n", screens[1]);
        Assert.True(MenuPage<TaskMenuPage>.Instance.Task.IsLocked);

        // Back on the course map a mission still opens its page (the task page's task is none of its tasks).
        Texts("key Escape\nframes 10\nkey Escape\nframes 20\npress BottomMenuButton[Missions].OnClicked\nframes 30\npress MissionView[Breathing].OnClicked\nframes 30");
        Assert.True(MenuPage<GuidedMissionMenuPage>.IsTopmost());
    }

    // Job: with the daily lesson on for the account, the home page starts it; a subscriber's length opens the shop,
    // the quick one starts the lesson on the server and brings the Learn stage with the voice's first task; back
    // home, the lesson is to be continued.
    [Fact]
    public void TheDailyLessonStartsOnTheServerAndBringsItsFirstStage()
    {
        server.Store.Settings["disabled_features"] = new JsonArray("enable_daily_lesson");
        SignUp("dl", "Voice");
        List<string> screens = Texts(@"press TopMenuButton[Home].OnClicked
frames 20
press HomeMenuPage.MainActionButton
frames 20
screen
press DailyLessonExtentToggleButton[Intense].OnClicked
frames 10
screen
key Escape
frames 20
press DailyLessonExtentToggleButton[Quick].OnClicked
frames 20");
        FramesUntil(() => MenuPage<DailyLessonStageMenuPage>.IsTopmost(), 80);
        screens.AddRange(Texts("frames 10\nscreen\nkey Escape\nframes 20\nscreen"));

        Assert.Contains("shows: \"How much time do you have today?\"", screens[0]);
        Assert.StartsWith("  ShopMenuPage\n", screens[1].Substring(screens[1].IndexOf("  ShopMenuPage")));
        Assert.Contains("  DailyLessonStageMenuPage\n", screens[2]);
        Assert.Contains("heading: text \"LEARN\"", screens[2]);
        Assert.Contains("shows: \"Sing A\"", screens[2]);
        Assert.Contains("MainActionText: text \"Continue your daily lesson\"", screens[3]);
        Assert.Equal("started", (string)server.Store.FindUser(server.Store.Users.Single(u => u.Username == "dl").Id).DailyLesson["status"]);
    }

    // Job: a voice mission's one task, a tutorial video, is done once the video ends: the mission is finished with
    // what it taught; finishing it asks for the mission's rating, and the mission opened again shows it mastered.
    [Fact]
    public void AMissionIsFinishedWhenItsTaskIsDone()
    {
        SignUp("mis", "Voice");
        List<string> screens = Texts(@"press MissionView[Breathing].OnClicked
frames 30
press GuidedMissionTaskView[Breathe].OnClicked
frames 60
press RatingMenuPage.OnBackPressed
frames 60
screen
press GuidedMissionMenuPage.PlayMission
frames 60
screen
key Escape
frames 30
press MissionView[Breathing].OnClicked
frames 30
screen");

        Assert.Contains("PlayButtonText: text \"Finish Mission\"", screens[0]);
        Assert.Contains("LeftMenuDescription: text \"Congratulations!\nIn this mission you have learned:\"", screens[0]);
        Assert.Contains("shows: \"Breathing from the belly\"", screens[0]);
        Assert.Contains("  RatingMenuPage\n", screens[1]);
        Assert.Contains("shows: \"Rate this mission\"", screens[1]);
        Assert.Contains("You have earned all the gold stars in this mission", screens[2]);
    }

    // Job: a mastered mission without song tasks, opened again, fills its progress bar and lists what it taught.
    [Fact]
    public void AMasteredMissionWithoutSongsShowsItsFullProgressAndWhatItTaught()
    {
        SignUp("gold", "Voice");
        List<string> screens = Texts(@"press MissionView[Breathing].OnClicked
frames 30
press GuidedMissionTaskView[Breathe].OnClicked
frames 60
press RatingMenuPage.OnBackPressed
frames 60
press GuidedMissionMenuPage.PlayMission
frames 60
key Escape
frames 30
press MissionView[Breathing].OnClicked
frames 30
screen");

        Assert.Contains("ProgressSlider: slider 1\n", screens[0]);
        Assert.Contains("shows: \"Breathing from the belly\"", screens[0]);
    }

    // Job: the page of a finished mission, opened again, is reused by a link to a mission not yet done: that mission
    // shows its play button ("Start"), not the finished one's page.
    [Fact]
    public void AMissionPageReusedForAnUnfinishedMissionOffersItsStart()
    {
        SignUp("reuse", "Voice");
        Texts(@"press MissionView[Breathing].OnClicked
frames 30
press GuidedMissionTaskView[Breathe].OnClicked
frames 60
press RatingMenuPage.OnBackPressed
frames 60
press GuidedMissionMenuPage.PlayMission
frames 60
key Escape
frames 30
press MissionView[Breathing].OnClicked
frames 30
link privaren://mission/5eed000000000000000007ec
frames 30");
        List<string> screens = Texts("screen");

        Assert.Equal("Your teacher", MenuPage<GuidedMissionMenuPage>.Instance.Mission.Title);
        Assert.Contains("PlayButtonText: text \"Start\"", screens[0]);
        Assert.Contains("PlayButton: active", screens[0]);
    }

    // Rule: a task row without an icon (which the row allows) still lists its task.
    [Fact]
    public void ATaskRowWithoutAnIconListsItsTask()
    {
        SignUp("noicon", "Voice");
        Texts("press MissionView[Breathing].OnClicked\nframes 30");
        GuidedMissionTaskView row = UnityEngine.Object.FindObjectOfType<GuidedMissionTaskView>();
        row.Icon = null;

        row.Initialize(row.Task);

        Assert.Equal("Breathe", row.Title.text);
    }

    // Job: a mission above the guided level opens its tasks as slides; its second task stays locked until the first
    // is done; the last one done brings the mission's end page with what it taught, then its rating question.
    [Fact]
    public void AMissionPageEndsWithWhatItTaught()
    {
        SignUp("vow", "Voice");
        List<string> screens = Texts(@"press MissionView[Vowels].OnClicked
frames 30
press TaskUI[Watch how to sing a round oh].OnPlayClicked
frames 10
screen");
        Assert.False(SyllabusTask("task-voice-vowels-o").IsCompleted);
        foreach (string task in new[] { "an open ah", "a round oh" })
        {
            Texts("press TaskUI[Watch how to sing " + task + "].OnPlayClicked\nframes 60");
            // A finished video asks for its rating one time in five: dismissed.
            if (MenuPage<RatingMenuPage>.IsTopmost()) Texts("key Escape\nframes 10");
        }
        FramesUntil(() => MenuPage<MissionEndMenuPage>.IsTopmost(), 80);
        screens.AddRange(Texts("screen\nkey Escape\nframes 20\nscreen"));

        Assert.Contains("  MissionMenuPage\n    heading: text \"VOWELS\"\n    shows: \"0%\"\n", screens[0]);
        Assert.Contains("  MissionEndMenuPage\n    heading: text \"VOWELS COMPLETED\"\n    shows: \"Open vowels\"\n", screens[1]);
        Assert.Contains("shows: \"Rate this mission\"", screens[2]);
    }

    // Job: a locked mission of the next level offers its skill test; its song is evaluated from the input (the sung A
    // gets both its notes right, the last one too, decided in the song's closing rest) and the end page passes it.
    [Fact]
    public void ALockedMissionOffersItsSkillTest()
    {
        SignUp("skill", "Voice");
        List<string> screens = Texts(@"press MissionView[Melodies].OnClicked
frames 20
screen
press GenericChoicePopup.OnButtonClicked 0
frames 30
screen
press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<SkillTestEndMenuPage>.IsTopmost(), 80);
        screens.AddRange(Texts("frames 30\nscreen"));

        Assert.Contains("messageText: text \"Would you like to take a skill test to unlock this mission?\"", screens[0]);
        Assert.Contains("  MissionMenuPage\n    heading: text \"SKILL TEST\"\n", screens[1]);
        Assert.Contains("shows: \"Level 2 skill test on Lead\"", screens[1]);
        Assert.Contains("shows: \"Skill test passed! You got 2 of 2 notes right and unlocked new missions!\"", screens[2]);
        Assert.False(Syllabi.CurrentSyllabus.GetMission("melody-2").IsLocked);
    }

    // Job: the weekly challenge of the guitar lists its songs and the time left; its history opens it again.
    [Fact]
    public void TheWeeklyChallengeListsItsSongs()
    {
        SignUp("chal", "Guitar");
        List<string> screens = Texts(@"press TopMenuButton[Challenges].OnClicked
frames 40
screen
press BottomMenuButton[History].OnClicked
frames 40
press ChallengeHistoryListRow[This week].OnClicked
frames 40
screen");

        Assert.Contains("  CurrentChallengeMenuPage\n", screens[0]);
        Assert.Matches("TimeLeft: text \"[0-9]+ (day|days|hour|hours|minute|minutes) left\"", screens[0]);
        Assert.Contains("shows: \"Open A\"", screens[0]);
        Assert.Contains("shows: \"Open E\"", screens[0]);
        Assert.Contains("  PreviousChallengeMenuPage\n    Title: text \"Open strings\"\n", screens[1]);
    }

    // Job: find the note: the player picks the chord's notes until each asked note is found; the end page counts
    // them and the task is done. Then chase the note: the sung input is heard, the right note passes, a wrong one not.
    [Fact]
    public void FindTheNoteAndChaseTheNoteCountWhatWasPlayed()
    {
        SignUp("mg", "Voice");
        Texts(@"press MissionView[Ear and voice].OnClicked
frames 30
press GuidedMissionTaskView[Find the note].OnClicked
frames 30
press TaskUI.OnPlayClicked
frames 200
press FindNoteLevel.PlayButtonClicked
frames 30");
        // Each asked note: the chord's notes picked in turn until it is found.
        for (int round = 0; round < 2 && !MenuPage<MinigameEndMenuPage>.IsTopmost(); round++)
            foreach (int note in new[] { 60, 64, 67 })
                if (MenuPage<FindNoteMenuPage>.IsTopmost()) Texts("press FindNoteLevel.NoteChosen " + note + "\nframes 60");
        FramesUntil(() => MenuPage<MinigameEndMenuPage>.IsTopmost(), 80);
        List<string> screens = Texts("screen");

        Assert.Contains("shows: \"Found all 2 notes! Good job!\"", screens[0]);
        Assert.True(SyllabusTask("task-voice-find-note").IsCompleted);

        // The warm-up video (it ends at once) unlocks the chase: the microphone's latency measured from the input, then
        // the notes to sing: the input's A passes the A, not the C after it, which is skipped.
        Texts("key Escape\nframes 30");
        // (the app's rating question comes when the process played enough before)
        if (MenuPage<RateGateMenu>.IsTopmost()) Texts("key Escape\nframes 30");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 80);
        Texts("key Escape");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 80);
        Texts("press GuidedMissionTaskView[Warm-up].OnClicked\nframes 120");
        if (MenuPage<RatingMenuPage>.IsTopmost()) Texts("key Escape\nframes 10");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 80);
        Texts("press GuidedMissionTaskView[Chase the note].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 80);
        Texts("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<AudioCalibration>.IsTopmost() || MenuPage<ChaseVoiceNoteMenuPage>.IsTopmost(), 80);
        if (MenuPage<AudioCalibration>.IsTopmost()) Texts("press AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<ChaseVoiceNoteMenuPage>.IsTopmost(), 80);
        Texts("frames 400\npress ChaseVoiceNoteMenuPage.SkipButtonPressed\nframes 60");
        screens = Texts("screen");

        Assert.Contains("shows: \"Finished 1 of 2 exercises!\"", screens[0]);
    }

    // Job: the interactive video lesson opens its page with the lesson's first scene; back closes it unfinished.
    [Fact]
    public void TheInteractiveLessonOpensItsScene()
    {
        SignUp("vid", "Voice");
        Texts(@"press MissionView[Voice lessons].OnClicked
frames 30
press GuidedMissionTaskView[Voice lesson].OnClicked
frames 30");

        Assert.True(MenuPage<InteractiveVideoMenuPage>.IsTopmost());
        Assert.Equal("intro", MenuPage<InteractiveVideoMenuPage>.Instance.TaskData.InitialVideo);
        Texts("key Escape\nframes 20");
        Assert.True(MenuPage<GuidedMissionMenuPage>.IsTopmost());
        Assert.False(SyllabusTask("task-voice-lesson-video").IsCompleted);
    }

    // Job: the Songs tab's first visit offers its tour; taken, the guide shows its steps one by one over the menu bar
    // and goes after the last.
    [Fact]
    public void TheSongsTourWalksItsSteps()
    {
        // A first visit of the Songs tab, as on a fresh install (the engine's stored preferences outlive a test).
        PrivarenSettings.IsFirstTimeSongsEntry = true;
        SignUp("guide", "Guitar");
        Texts("press TopMenuButton[Songs].OnClicked");
        FramesUntil(() => MenuPage<SongsGuideMenuPage>.IsTopmost(), 80);
        List<string> screens = Texts(@"press SongsGuideMenuPage.HandleStartTourClick
frames 30
screen
press GuideStepsContent.NextStep
frames 40
screen
press GuideStepsContent.NextStep
frames 40
press GuideStepsContent.NextStep
frames 40
press GuideStepsContent.NextStep
frames 40");

        Assert.Contains("shows: \"Use the search to find your favourite songs.\"", screens[0]);
        Assert.Contains("shows: \"Check out the collections to discover the most popular songs in Privaren.\"", screens[1]);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<GuideStepsContent>());
    }

    // Rule: a skill test passes at 60% of its notes, counted over its songs' records (the matches of every timing):
    // 3 of 5 pass; 2 of 5 over two songs leave one to go (under half right: the end page sends back, not to a retry).
    [Fact]
    public void ASkillTestPassesAtSixtyPercentOfItsNotes()
    {
        SkillTestResult passed = SkillTestResult.Create(new List<SongPlayInformation> { new SongPlayInformation(new[] { 2, 1 }, "s", 0, 300, 5, 0, true) }, 0.6f);
        SkillTestResult missed = SkillTestResult.Create(new List<SongPlayInformation>
        {
            new SongPlayInformation(new[] { 1, 0 }, "s", 0, 100, 3, 0, true),
            new SongPlayInformation(new[] { 0, 1 }, "t", 0, 100, 2, 0, true),
        }, 0.6f);

        Assert.True(passed.Passed);
        Assert.False(missed.Passed);
        Assert.Equal(1, missed.MoreNotesNeededToPass);
        Assert.Equal(0.4f, missed.SuccessRatio);
    }

    static Task SyllabusTask(string id)
    {
        return Syllabi.CurrentSyllabus.Missions.Values.SelectMany(m => m.Tasks).Single(t => t.Id == id);
    }
}
