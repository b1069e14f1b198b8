using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The voice teacher choice as a user reaches it: the Player's start chain and input, the game's server stand-in
// in-process with its seed (the voice's mission "Your teacher", opened by its link), a new voice account signed up
// through the pages.
[Collection("Engine")]
public class VoiceTeacherJobTests : JobRun
{
    // Job: the task lists the teachers; a teacher's details left without choosing leave the task open; another one
    // chosen completes the task (saved to the server) and the mission page shows the mission finished.
    [Fact]
    public void ChoosingATeacherCompletesTheTask()
    {
        Start();
        SignUpToCourseMap("vt", "Voice");
        Texts("link privaren://mission/5eed000000000000000007ec");
        FramesUntil(() => MenuPage<GuidedMissionMenuPage>.IsTopmost(), 30);
        List<string> screens = Texts(@"press GuidedMissionTaskView[Choose a teacher].OnClicked
frames 30
screen
press VoiceTeacherSelectionMenuPage.OnTeacherButtonPress Tom (41)
frames 20
screen
key Escape
frames 20
screen");
        Assert.False(MissionManager.CurrentTask.IsCompleted);
        screens.AddRange(Texts(@"press VoiceTeacherSelectionMenuPage.OnTeacherButtonPress Maria (34)
frames 20
press VoiceTeacherDetailsMenuPage.OnSelectButtonPressed
frames 60
screen"));

        Assert.Contains("  VoiceTeacherSelectionMenuPage\n", screens[0]);
        Assert.Contains("shows: \"Maria (34)\"\n    shows: \"Pop - Choir\"\n    shows: \"Tom (41)\"\n    shows: \"Jazz - Soul\"", screens[0]);
        Assert.Contains("  VoiceTeacherDetailsMenuPage\n    nameLabel: text \"Tom (41)\"\n    detailsLabel: text \"Tom sings jazz standards and teaches by ear.\"\n", screens[1]);
        Assert.Contains("  VoiceTeacherSelectionMenuPage\n", screens[2].Substring(0, screens[2].IndexOf("  GuidedMissionMenuPage")));
        Assert.Contains("PlayButtonText: text \"Finish Mission\"", screens[3]);
        JsonObject progress = server.Store.Users.Single(u => u.Username == "vt").Progress("voice");
        Assert.Equal(1f, float.Parse((string)progress["tasks"]["task-voice-teacher"]["completion"], CultureInfo.InvariantCulture));
        NoException();
    }
}
