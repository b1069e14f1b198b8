using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

// The developer menu and the interactive video editor it opens as an admin of the game's content runs them (their steps
// files, Player/steps/, as the Player runs them): the game started as the Player starts it, the user's input through the
// Player's commands, the game's server stand-in in-process with its seed accounts. The remote switch the creator needs
// is set as the variables page sets it (an override); it, the development mode the taps turn on and the home folder
// whose desktop the editors save to are restored after the test.
[Collection("Engine")]
public class DevMenuJobTests : JobRun
{
    readonly string home = Environment.GetEnvironmentVariable("HOME");
    readonly string desktop = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Desktop");

    public DevMenuJobTests()
    {
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        VariableDeclarations.Voice.AllowAccess.SetValueOverride(true);
        Directory.CreateDirectory(desktop);
        Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(desktop));
    }

    public override void Dispose()
    {
        base.Dispose();
        VariableDeclarations.Reset();
        PrivarenSettings.DevelopmentMode = false;
        Environment.SetEnvironmentVariable("HOME", home);
        Directory.Delete(Path.GetDirectoryName(desktop), true);
    }

    // Job: four taps open nothing, five open the developer menu; its variables page lists every variable and takes an
    // edit; the test notification reaches the server; the instrument switched, the course map shows the bass's missions;
    // signed in as tom, who is no admin, the creator does not open; nothing throws.
    [Fact]
    public void TheDeveloperMenusControlsRun()
    {
        Start();
        Do(File.ReadAllText(StepsFile("dev-menu.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        NoException();
        Assert.DoesNotContain(screens[0], l => l.Contains("DevMenu"));
        Assert.Contains("  DevMenu (active, not in MenuManager's stack)", screens[1]);
        Assert.Contains("    contents: active", screens[1]);
        foreach (IVariable variable in LeanplumVariableRegistry.AllVariables.Where(VariableRow.CanEdit))
            Assert.Contains("    shows: \"" + variable.Name + "\"", screens[2]);
        Assert.Equal("draft", VariableDeclarations.Voice.SyllabusVersion.Value);
        GameServer.User ada = server.Store.FindByEmailOrUsername("ada");
        Assert.Contains(server.Store.Notifications, n => n.UserId == ada.Id && (string)n.Data["headline"] == "This is a test notification.");
        Assert.Contains("    messageText: text \"Instrument was changed successfully!\"", screens[3]);
        Assert.Equal("bass", ada.LastInstrument);
        Assert.Contains("    shows: \"First grooves\"", screens[4]);
        Assert.Contains("    ProfileName: text \"tom\"", screens[5]);
        Assert.Null(MenuPage<InteractiveVideoEditorMenuPage>.Instance);
        Assert.DoesNotContain(screens[6], l => l.Contains("DevMenu"));
    }

    // Job: the variables page's reset, after the edit of dev-menu.txt, shows each row once with its default value again.
    [Fact]
    public void TheVariablesPagesResetShowsTheDefaults()
    {
        Start();
        string steps = File.ReadAllText(StepsFile("dev-menu.txt"));
        Do(steps.Substring(0, steps.IndexOf("key Escape", steps.IndexOf("OnVariablesClicked"))).TrimEnd()
            + "\npress VariablesMenuPage.OnResetClicked\nframes 5\nscreen");
        List<string> screen = Screens().Last();
        NoException();
        int row = screen.IndexOf("    shows: \"Voice.Syllabus Version\"");
        Assert.Single(screen, l => l == "    shows: \"Voice.Syllabus Version\"");
        Assert.Equal(new[] { "    shows: \"main\"", "    shows: \"main\"" }, screen.Skip(row + 1).Take(2));
    }

    // Job: the creator lists the server's videos; a lesson with an event of each kind at the times set on the timeline,
    // one edited and one deleted, plays in the preview (the song chosen for the song selection shown there) and is saved
    // to the desktop with those times; nothing throws.
    [Fact]
    public void ALessonWithEachKindOfEventIsSavedWithItsTimes()
    {
        Start();
        Do(File.ReadAllText(StepsFile("video-editor.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        NoException();
        Assert.Contains("    shows: \"Breathing\"", screens[0]);
        // The lesson's video plays inside the option's event (1-2 s); its time is the real time the frames took.
        string video = Assert.Single(screens[6], l => l.Contains("warmup{0}.mp4\" at "));
        double at = double.Parse(video.Split(" at ")[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(at, 1.0, 2.0);
        Assert.Contains("    shows: \"Sing along\"", screens[6]);
        Assert.Contains("    shows: \"Open A\"", screens[7]);
        var lesson = JsonConvert.DeserializeObject<InteractiveVideoMetaData>(File.ReadAllText(Path.Combine(desktop, "first-lesson.json")));
        SceneData scene = lesson.VideoData["warmup"];
        Assert.Equal("[completion]:1", scene.OnEndVideoAction);
        Assert.Equal(new[] { "1-2 Sing along", "2-3", "3-5", "5-6", "6-7", "7-8", "8-9" },
            scene.Events.Select(e => e.EventStart.TotalSeconds + "-" + e.EventEnd.TotalSeconds + (e.Options == null ? "" : " " + e.Options.Single().ButtonTitle)));
        Assert.NotNull(scene.Events[1].MiniGame);
        Assert.Equal(1.5, scene.Events[2].PitchDrawingData.Duration.TotalSeconds);
        Assert.Equal(5.5, scene.Events[3].SpectrogramData.TimeStart.TotalSeconds);
        Assert.Equal("guitar-open-a", scene.Events[4].SongSelectionData.Single().SongId);
        Assert.Equal(57, scene.Events[5].ChaseNote.Steps.Single().MidiInfo.Single().MidiValue);
        Assert.Equal("[trainingplan]", scene.Events[6].GenericActionData.Actions.Single());
    }

    // Job: the lesson of video-editor.txt in the preview: once its chase the note (7-8 s) is over, the widget area
    // that held the game is hidden again.
    [Fact]
    public void ThePreviewHidesTheWidgetAreaAfterItsGame()
    {
        Start();
        string steps = File.ReadAllText(StepsFile("video-editor.txt"));
        Do(steps.Substring(0, steps.IndexOf("frames", steps.IndexOf("PreviewLesson"))).TrimEnd());
        FramesUntil(() => MenuPage<InteractiveVideoMenuPage>.Instance.UIVideoPlayer.CurrentPlaybackTime.TotalSeconds > 8.2, 80);
        NoException();
        Assert.False(MenuPage<InteractiveVideoMenuPage>.Instance.WidgetArea.gameObject.activeSelf);
    }

    // Rule: a chase-the-note step reopened and given another type in its pop-up, then backed out of, keeps its type.
    [Fact]
    public void AChaseNoteBackedOutOfKeepsItsType()
    {
        Start();
        Do(File.ReadAllText(StepsFile("video-editor.txt")).TrimEnd().Replace("press VideoEditorChaseNotePopupMenuPage.Apply\n",
            "press VideoEditorChaseNotePopupMenuPage.Apply\npress VideoEditorChaseNoteEventMenuPage.ModifyNote 0\npress VideoEditorChaseNotePopupMenuPage.SetMidiInfoType 0\nkey Escape\n"));
        NoException();
        var lesson = JsonConvert.DeserializeObject<InteractiveVideoMetaData>(File.ReadAllText(Path.Combine(desktop, "first-lesson.json")));
        TrainingPianoRollMidiValue note = lesson.VideoData["warmup"].Events[5].ChaseNote.Steps.Single().MidiInfo.Single();
        Assert.Equal(GridPositionMode.Absolute, note.Type);
        Assert.Equal(57, note.MidiValue);
    }

    // Job: the break-out designer, opened from the creator: the rows and columns, the voice range and the steps chosen
    // (one removed) are saved to the desktop as the level; the designer closes to the creator.
    [Fact]
    public void TheBreakOutDesignerSavesItsLevel()
    {
        Start();
        Do(File.ReadAllText(StepsFile("break-out-designer.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        NoException();
        Assert.Contains("    rowsText: text \"Rows: 3\"", screens[1]);
        Assert.Contains("    colsText: text \"Columns: 4\"", screens[1]);
        Assert.Equal("InteractiveVideoEditorMenuPage", Top(screens[2]));
        var level = JsonConvert.DeserializeObject<BreakOutGameData>(File.ReadAllText(Path.Combine(desktop, "first-level.json")));
        Assert.Equal(3, level.NumRows);
        Assert.Equal(4, level.NumCols);
        Assert.Equal(VocalRange.Middle, level.VoiceRangeFrom);
        Assert.Equal(new[] { 2, 4 }, level.Steps);
    }
}
