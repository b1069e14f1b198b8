using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// A new song's backing track as a user gives it (Player/steps/backing-track.txt): the game started as the Player starts
// it, the user's input through the Player's commands, the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class BackingTrackJobTests : JobRun
{
    // Job: the editor's backing-track options open the link page; no link is refused by its check, the link of a song's
    // audio on the server (here the steps' four chords, C, G, Am and F, two seconds each) becomes the song's backing track
    // (its length read from the audio), analysed on the device with no error; "Detect chords" (asked first) places the
    // chords the analysis estimated, at the times they change.
    [Fact]
    public void ALinkedBackingTrackIsLoadedIntoANewSong()
    {
        server.Store.FindSong("guitar-open-a").Audio = File.ReadAllBytes(StepsFile("backing-track-chords.wav"));
        Onboarded("tracy", email: "track@example.com");
        Start();
        Do(LogIn("track@example.com"));
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 60");
        if (MenuPage<SongsGuideMenuPage>.Visible.Value) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 10");
        Do(@"press SongsMenuBar.OnAddSongClick
frames 10
press CreateContentMenuPage.OnCreateNewSongClicked
frames 20
tap EditorTopBar.backingTrackOptionsButton
frames 10
tap BackingTrackPopup.editBackingTrackButton
frames 10
screen
press BackingTrackMenuPage.HandleSubmitUrlButtonOnClick
frames 10
screen
key Escape
frames 10
type BackingTrackMenuPage.SubmitBackgroundTrackUrlField " + server.Address + @"/songs/audio/ogg/guitar-open-a
press BackingTrackMenuPage.HandleSubmitUrlButtonOnClick
frames 120
screen
tap EditorTopBar.backingTrackOptionsButton
frames 10
tap BackingTrackPopup.transcribeButton
frames 30
screen
press GenericChoicePopup.OnButtonClicked 0
frames 60
screen");
        List<List<string>> screens = Screens();

        Assert.Equal("BackingTrackMenuPage", Top(screens[0]));
        Assert.Contains("    Message: text \"Invalid URL\"", screens[1]);
        Assert.DoesNotContain("  GenericErrorPopup", screens[2]);
        Assert.Contains("    backingTrackHelperButton: button not active", screens[2]);
        Assert.Equal(8.0, EditorUICanvas.CurrentBackingTrack.Duration.TotalSeconds, 2);
        Assert.Contains("    title: text \"Detect chords\"", screens[3]);
        Assert.Equal(new[] { "C", "G", "AMinor", "F" }, screens[4].SkipWhile(l => l != "  TabEditorCanvas (no MenuManager page)").Where(l => l.StartsWith("    shows: ")).Take(4).Select(l => l.Split('"')[1]));
        Assert.Equal(new[] { 0.0, 2, 4, 6 }, EditorUICanvas.Instance.AudioAnalysisData.Chords.Select(c => System.Math.Round(c.Position.Start.TotalSeconds)));
        NoException();
    }

    // Rule: the backing-track options opened while manual sync is on show the switch on and leave manual sync alone;
    // the popup stays open for the user's choice.
    [Fact]
    public void TheOptionsOpenedWithManualSyncOnLeaveManualSyncOn()
    {
        new UnityEngine.GameObject("runner").AddComponent<CoroutineRunner>();
        var popup = (BackingTrackPopup)UnityEngine.EngineLoop.CreateSceneObject(typeof(BackingTrackPopup));
        var actions = new List<EditorAction>();
        popup.SetActionCallback((action, target) => actions.Add(action));
        popup.SetManualSyncActive(true, false);

        UnityEngine.EngineLoop.Run(60);

        Assert.DoesNotContain(EditorAction.ManualAlign, actions);
    }

    // Rule: the tempo dial turned up and back to the starting tempo puts the sync line back on it, as the tempo the
    // popup shows and reports.
    [Fact]
    public void TheTempoDialTurnedBackPutsTheSyncLineBackOnTheStartingTempo()
    {
        var line = (AudioSyncLine)UnityEngine.EngineLoop.CreateSceneObject(typeof(AudioSyncLine));
        var popup = (TempoPopup)UnityEngine.EngineLoop.CreateSceneObject(typeof(TempoPopup));
        line.Tempo = 120;
        popup.SetTempo(120);
        popup.InjectDependencies(line, (tempo, changed, syncLine) => { });

        popup.RotateDial(5, tempo => { });
        popup.RotateDial(-5, tempo => { });

        Assert.Equal(120, line.Tempo);
    }
}
