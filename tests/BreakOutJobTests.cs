using UnityEngine;
using Xunit;

// The break-out as a user reaches it: the Player's start chain and input, the game's server stand-in in-process with
// its seed (the voice syllabus's "Break out" mission, opened by its link), a new singer signed up through the pages,
// a sung A3 as the microphone's input.
[Collection("Engine")]
public class BreakOutJobTests : JobRun
{
    public BreakOutJobTests()
    {
        Start("sing-a.wav");
    }

    // Job: the break-out shows the note range of its task (A3 to C#4 from the middle of the singer's range) and its
    // score, each label's background as tall as its third of the play area, and the sung A3 pulls the voice magnet to
    // the range's lowest note, the paddle after it to the play area's bottom (as far down as it fits).
    [Fact]
    public void TheSungNoteMovesThePaddleToItsPlaceInTheRange()
    {
        SignUpToCourseMap("bo", "Voice");
        Texts("link privaren://mission/5eed00000000000000000b01");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Break out].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<AudioCalibration>.IsTopmost() || MenuPage<BreakOutMenuPage>.IsTopmost(), 80);
        if (MenuPage<AudioCalibration>.IsTopmost()) Texts("press AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<BreakOutMenuPage>.IsTopmost(), 80);
        string screen = Texts("frames 60\nscreen")[0];

        Assert.Contains("  BreakOutMenuPage\n    PlayArea: active\n    shows: \"0\"\n    shows: \"A\"\n    shows: \"B\"\n    shows: \"C#\"\n", screen);
        BreakOutMenuPage page = MenuPage<BreakOutMenuPage>.Instance;
        float height = page.PlayArea.GetComponent<RectTransform>().rect.height;
        BreakOutNoteLabel[] labels = page.NoteRange.NoteLabelPool.GetComponentsInChildren<BreakOutNoteLabel>();
        Assert.Equal(3, labels.Length);
        Assert.All(labels, label => Assert.Equal(height / 3, label.Background.rectTransform.sizeDelta.y, 3));
        RectTransform paddle = page.Paddle.GetComponent<RectTransform>();
        Assert.InRange(page.VoiceMagnet.GetPosition(), -height / 2, -height / 2 + height / 8);
        Assert.Equal((-height + paddle.sizeDelta.x) / 2, paddle.anchoredPosition.y, 3);
    }
}
