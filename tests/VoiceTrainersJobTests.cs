using System.Linq;
using UnityEngine;
using Xunit;

// The voice games as a user reaches them: the Player's start chain and input, the game's server stand-in in-process
// with its seed (the voice syllabus's "Voice games" mission, opened by its link), a new singer signed up through the
// pages, a sung A3 as the microphone's input.
[Collection("Engine")]
public class VoiceTrainersJobTests : JobRun
{
    public VoiceTrainersJobTests()
    {
        Start("sing-a.wav");
    }

    // Job: the delivery trainer lays its platforms on the task's notes (A3, B3, A3) with a moving platform between each
    // two, and the sung A3 raises or lowers the moving ones to its pitch (three units a semitone).
    [Fact]
    public void TheDeliveryTrainerMovesItsPlatformsToTheSungNote()
    {
        SignUpToCourseMap("dv", "Voice");
        Texts("link privaren://mission/5eed00000000000000000101");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        Texts("press GuidedMissionTaskView[Delivery].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Texts("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<AudioCalibration>.IsTopmost() || MenuPage<DeliveryVoiceTrainerMenuPage>.IsTopmost(), 80);
        if (MenuPage<AudioCalibration>.IsTopmost()) Texts("press AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<DeliveryVoiceTrainerMenuPage>.IsTopmost(), 80);
        Texts("frames 120");

        var platforms = Object.FindObjectsOfType<DeliveryVoiceTrainerPlatform>().Where(p => p.gameObject.activeSelf).ToList();
        Assert.Equal(new[] { "A3", "A3", "B3" }, platforms.Where(p => p.NoteTextLabel.text.Length > 0 && p.transform.position.x % 10 == 0)
            .Select(p => p.NoteTextLabel.text).OrderBy(t => t));
        var moving = platforms.Where(p => p.transform.position.x % 10 != 0).ToList();
        Assert.Equal(2, moving.Count);
        Assert.All(moving, p => Assert.InRange(p.transform.position.y, 56.5f * 3, 57.5f * 3));
        Assert.Contains("text \"0000000000\"", Texts("screen")[0]);
    }
}
