using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The ear puzzle as a user reaches it: the Player's start chain and input, the game's server stand-in in-process with
// its seed (the voice syllabus's "Ear puzzles" mission, opened by its link), a new singer signed up through the pages.
[Collection("Engine")]
public class EarPuzzleJobTests : JobRun
{
    public EarPuzzleJobTests()
    {
        Start();
    }

    // Job: the puzzle's first level, its notes in rising order, is solved when played and the next one shows; the
    // second's notes are not falling: its check fails at the second slot; skipped once its tries are used up, the end
    // page counts one level of two and the task keeps the first level's bit.
    [Fact]
    public void TheEarPuzzleChecksThePlayedNotes()
    {
        SignUpToCourseMap("ear", "Voice");
        Texts("link privaren://mission/5eed0000000000000000ea01");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Ear puzzle].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked\nframes 30");
        EarPuzzleMenuPage page = MenuPage<EarPuzzleMenuPage>.Instance;
        Assert.Equal("Going up", page.Header.text);

        Texts("press EarPuzzleLevel.OnPlayButtonPressed");
        FramesUntil(() => page.Header.text == "Going down", 30);
        Assert.Equal(EarPuzzleLevelState.Completed, page.PuzzleLevels[0].LevelState);

        Texts("press EarPuzzleLevel.OnPlayButtonPressed\nframes 120");
        EarPuzzleNote g = Object.FindObjectsOfType<EarPuzzleNote>().Single(n => n.Pitch == 67);
        Assert.Equal(EarPuzzleSlot.SlotStatus.Error, g.ActiveSlot.SlotState);
        Assert.Equal(EarPuzzleLevel.GameState.Idle, page.ActiveLevel.GameFSM.ActiveState);
        Texts("press EarPuzzleLevel.OnPlayButtonPressed\nframes 120\npress EarPuzzleLevel.OnPlayButtonPressed\nframes 120");
        Assert.True(page.NextLevelButton.activeSelf);
        Texts("press EarPuzzleMenuPage.NextLevelClicked\nframes 30");

        Assert.True(MenuPage<MinigameEndMenuPage>.IsTopmost());
        Assert.Contains("shows: \"Completed 1 out of 2 Puzzles!\"", Texts("screen")[0]);
        Assert.Equal(1f / 1024, Syllabi.CurrentSyllabus.Missions.Values.SelectMany(m => m.Tasks).Single(t => t.Id == "task-voice-ear-puzzle").Completion);
    }

    // Job: the puzzle left on its second level, its mission's link opened and the puzzle played again: the page shows
    // the task anew, its second level not yet played.
    [Fact]
    public void ThePuzzlePlayedAgainFromItsLinkStartsAnew()
    {
        SignUpToCourseMap("ear", "Voice");
        Texts("link privaren://mission/5eed0000000000000000ea01");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Ear puzzle].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked\nframes 30\npress EarPuzzleLevel.OnPlayButtonPressed");
        FramesUntil(() => MenuPage<EarPuzzleMenuPage>.Instance.Header.text == "Going down", 30);

        Texts("link privaren://mission/5eed0000000000000000ea01");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Ear puzzle].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked\nframes 30");

        EarPuzzleMenuPage page = MenuPage<EarPuzzleMenuPage>.Instance;
        Assert.Equal("Going up", page.Header.text);
        Assert.Equal(EarPuzzleLevelState.Unplayed, page.PuzzleLevels[1].LevelState);
    }

    // Job: the page tried on its example data (its local test switch on), three levels where the task has two: each
    // level is built and the first shows.
    [Fact]
    public void ThePuzzleTestedLocallyBuildsEachExampleLevel()
    {
        SignUpToCourseMap("ear", "Voice");
        Texts("link privaren://mission/5eed0000000000000000ea01");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Ear puzzle].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked\nframes 30");
        MinigameTask task = Syllabi.CurrentSyllabus.Missions.Values.SelectMany(m => m.Tasks).OfType<MinigameTask>().Single(t => t.Id == "task-voice-ear-puzzle");
        EarPuzzleMenuPage page = MenuPage<EarPuzzleMenuPage>.Instance;
        var levels = ((EarPuzzleTaskData)task.GameData).Levels;
        page.TestLocally = true;
        page.DataExample = JsonConvert.SerializeObject(new EarPuzzleTaskData { Levels = levels.Concat(levels.Take(1)).ToList() });

        EarPuzzleMenuPage.Show(task);

        Assert.Equal(3, page.PuzzleLevels.Count);
        Assert.Equal("Going up", page.Header.text);
    }
}
