using System.Collections.Generic;
using System.Linq;
using MusicScore;
using Xunit;

// The song editor's job as a user runs it: the game started as the Player starts it, the user's input through the
// Player's commands (Player.InputCommands), the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class EditorJobTests : JobRun
{
    public EditorJobTests()
    {
        Onboarded("tabby", email: "tab@example.com");
        // A fresh install: the Songs tab's first visit asks whether to take its tour.
        PrivarenSettings.IsFirstTimeSongsEntry = true;
    }

    // What the tab editor's canvas shows, from its line to the next screen part.
    static List<string> Tab(List<string> screen)
    {
        return screen.SkipWhile(l => !l.StartsWith("  TabEditorCanvas")).Skip(1).TakeWhile(l => l.StartsWith("    ")).ToList();
    }

    // Job: a new song in the editor (the Songs tab's tour declined): two notes tapped on the strings with their frets, copied and pasted to bar 2,
    // saved (no title first: the page's check), then found again and opened in the editor from the server.
    [Fact]
    public void ASongWrittenInTheEditorIsSavedAndOpensAgain()
    {
        List<List<string>> screens = Run(LogIn("tab@example.com") + @"
press TopMenuButton[Songs].OnClicked
frames 60
press SongsGuideMenuPage.HandleNoTourClick
frames 10
press SongsMenuBar.OnAddSongClick
frames 10
press CreateContentMenuPage.OnCreateNewSongClicked
frames 20
tap TabStringLine 50 130
tap Button[3]
tap TabStringLine 150 70
tap Button[5]
drag TabStringLine 10 150 190 60 50
tap GroupSelectionPopup.copyButton
tap BackgroundObjectController 450 0 50
tap PasteSelectionPopup.pasteButton
frames 15
screen
tap EditorUICanvas.saveSongButton
frames 30
press SongSavePage.OnSaveButtonClicked
frames 5
screen
type SongSavePage.nameInput First Riff
press SongSavePage.OnSaveButtonClicked
frames 30
screen
press GenericChoicePopup.OnButtonClicked 0
frames 30
type SongsMenuBar.inputField First Riff
press SongsMenuBar.OnSearchPhraseChanged First Riff
press SongsMenuBar.OnSearchPhraseEndEdit
frames 90
press ContentListRow[First Riff].OnMoreSelected
frames 20
press SongContextPopup.OnEditClicked
frames 150
screen");
        string[] riff = { "    shows: \"3\"", "    shows: \"5\"", "    shows: \"3\"", "    shows: \"5\"" };
        Assert.Equal(riff, Tab(screens[0]).Where(l => riff.Contains(l)).ToArray());
        Assert.Contains("    shows: \"Song title missing\"", screens[1]);
        Assert.Contains("    messageText: text \"Song added successfully!\"", screens[2]);
        GameServer.SongRecord saved = server.Store.Songs.Single(s => s.Title == "First Riff");
        Assert.Equal("tabby", saved.Artist);
        // The score the server keeps: the four notes at beats 1, 2, 5 and 6, read back as the game reads it.
        Score score = PrivarenMusicXmlParser.GetScoreFromXmlDocument(PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(
            MusicScore.Utilities.ExtractMusicXmlFromCompressedMxl(saved.File)));
        MusicScoreTab tab = MusicScoreTab.ConvertFromPart(score.Parts[0]);
        Assert.Equal(new[] { 0, 1, 4, 5 }, tab.TabEvents.Select(e => e.OnsetTick / tab.TicksPerQuarter).ToArray());
        Assert.Equal(new[] { 3, 5, 3, 5 }, tab.TabEvents.Select(e => e.Frets.Notes.Single().StringAndFret.Fret).ToArray());
        Assert.Equal(riff, Tab(screens[3]).Where(l => riff.Contains(l)).ToArray());
        Assert.True(EditorUICanvas.IsOpen);
        // The app closed, every object torn down as the engine does: nothing throws.
        UnityEngine.EngineLoop.Reset();
        NoException();
    }

    // Rule: the score the editor saves states the tempo at its start with divisions of its own; the tab's come back
    // for its notes, so a note on beat 2 is read back on beat 2, not squeezed to the bar's start.
    [Fact]
    public void ATabSavedWithItsTempoKeepsItsNotesWhereTheyWere()
    {
        Score empty = MusicScore.Utilities.CreateDefaultEmptyScore(4, 96, Instrument.Guitar);
        MusicScoreTab tab = MusicScoreTab.ConvertFromPart(empty.Parts[0]);
        int quarter = tab.TicksPerQuarter;
        var note = new TabEvent(quarter, quarter, new TabFrets());
        note.Frets.Notes.Add(new TabNote(new StringAndFret(1, 5)));
        tab.InsertAndOverride(note);

        MusicScoreTab readBack = MusicScoreTab.ConvertFromPart(tab.ConvertToScore().Parts[0]);

        TabEvent read = readBack.TabEvents.Single();
        Assert.Equal(1, read.OnsetTick / readBack.TicksPerQuarter);
        Assert.Equal(quarter, read.Duration * quarter / readBack.TicksPerQuarter);
        Assert.Equal(5, read.Frets.Notes.Single().StringAndFret.Fret);
    }
}
