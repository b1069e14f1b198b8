using System.Text.Json.Nodes;
using Xunit;

// Chase the note as a singer plays it: the Player's start chain and input, the game's server stand-in in-process with
// its seed (the voice's "Ear and voice" mission), a voice account that has done the tasks before the chase.
[Collection("Engine")]
public class ChaseTheNoteJobTests : JobRun
{
    // Job: each step is taken when its note is held after a wrong one (the steps' chase-wrong-notes.wav: the A an octave
    // low, then A3; a wrong B3, then C4).
    [Fact]
    public void ChaseTakesTheRightNoteAfterAWrongOne()
    {
        Onboarded("cn", instrument: "voice").Progress("voice")["tasks"] = JsonNode.Parse(
            "{\"task-voice-find-note\": {\"completion\": \"1\"}, \"task-voice-warmup-video\": {\"completion\": \"1\"}}");
        Start("chase-wrong-notes.wav");
        Do(LogIn("cn"));
        CloseNews();
        Do("press MissionView[Ear and voice].OnClicked\nframes 30\npress GuidedMissionTaskView[Chase the note].OnClicked");
        FramesUntil(() => MenuPage<MinigameOverviewMenuPage>.IsTopmost(), 30);
        Do("press TaskUI.OnPlayClicked");
        FramesUntil(() => MenuPage<AudioCalibration>.IsTopmost() || MenuPage<ChaseVoiceNoteMenuPage>.IsTopmost(), 30);
        if (MenuPage<AudioCalibration>.IsTopmost()) Do("press AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<ChaseVoiceNoteMenuPage>.IsTopmost(), 40);
        FramesUntil(() => MenuPage<MinigameEndMenuPage>.IsTopmost(), 80);

        Assert.Contains("shows: \"Finished all 2 exercises! Good job!\"", Texts("screen")[0]);
    }
}
