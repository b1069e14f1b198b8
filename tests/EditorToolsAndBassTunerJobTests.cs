using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using MusicScore;
using MusicXMLUtils.Structure;
using Xunit;

// The song editor's tools and the bass's tuner as a user runs them: their steps files (Player/steps/) through the
// Player's commands in the game started as the Player starts it, the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class EditorToolsAndBassTunerJobTests : JobRun
{
    public EditorToolsAndBassTunerJobTests()
    {
        // The editor's job after its sign-up: the account onboarded, the Songs tab's first visit (its tour question).
        Onboarded("cora", email: "cora@example.com");
        PrivarenSettings.IsFirstTimeSongsEntry = true;
    }

    // Job: the editor's tools (Player/steps/editor-tools.txt as the Player runs it): a chord dragged over three strings
    // named in the chord pop-up (its root's sharp shown), a note tapped at the zoom chosen, the grid's pop-up, fill
    // refused without a backing track, a bar's removal refused (four bars at least) and a bar inserted, the song saved:
    // the server keeps it all; nothing throws (the score the editor exports while the chord pop-up is open included).
    [Fact]
    public void AChordANoteAtTheZoomAndAFifthBarAreSaved()
    {
        string steps = File.ReadAllText(StepsPath("editor-tools.txt")).TrimEnd();
        List<List<string>> screens = Run(LogIn("cora@example.com") + steps.Substring(steps.IndexOf("press TopMenuButton[Songs]")));
        NoException();
        Assert.Contains("    shows: \"F#Minor\"", screens[1]);
        Assert.Contains("    shows: \"7\"", screens[2]);
        Assert.Contains("    shows: \"F#Minor\"", screens[2]);
        Assert.Contains("    GridDivisionPopup:", screens[3]);
        Assert.Contains("ActionButton.Button is not active or not interactable: nothing happens", output);
        Assert.Contains("      removeText: text \"Remove 1 bar\"", screens[4]);
        Assert.Contains("    messageText: text \"Song added successfully!\"", screens[5]);
        GameServer.SongRecord saved = server.Store.Songs.Single(s => s.Title == "Chords");
        MusicScoreTab tab = MusicScoreTab.ConvertFromPart(PrivarenMusicXmlParser.GetScoreFromXmlDocument(
            PrivarenMusicXmlParser.GetXmlDocumentFromXmlBytes(MusicScore.Utilities.ExtractMusicXmlFromCompressedMxl(saved.File))).Parts[0]);
        Assert.Equal(5, tab.TabMeasures.Count);
        TabEvent chord = tab.TabEvents.Single(e => e.OnsetTick == 0);
        Assert.Equal(Step.F, chord.Frets.Harmony.RootPitch.Step);
        Assert.Equal(1m, chord.Frets.Harmony.RootPitch.Alter);
        Assert.Equal(KindValue.Minor, chord.Frets.Harmony.ChordType);
        TabEvent note = tab.TabEvents.Single(e => e.OnsetTick != 0);
        Assert.Equal(1, note.OnsetTick / tab.TicksPerQuarter);
        Assert.Equal(7, note.Frets.Notes.Single().StringAndFret.Fret);
    }

    // Job: the tuner on the bass's standard tuning (Player/steps/tuner-bass.txt as the Player runs it): the seed's open A
    // string of a bass heard in tune; back: the success page.
    [Fact]
    public void TheBassTunerHearsItsAStringInTune()
    {
        Start("../../stubs/GameServer/data/audio/bass-open-a.wav");
        Do(File.ReadAllText(StepsPath("tuner-bass.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        Assert.Equal("  TunerMenuPage", screens[0][1]);
        Assert.Contains("      displayTitle: text \"STANDARD TUNING\"", screens[0]);
        Assert.Contains("      letterDisplay: text \"A\"", screens[0]);
        Assert.Contains("      beginerGO: active", screens[0]);
        Assert.Equal("  TuningSuccessMenuPage", screens[1][1]);
    }

    static string StepsPath(string name, [CallerFilePath] string here = "")
    {
        return Path.Combine(Path.GetDirectoryName(here), "..", "Player", "steps", name);
    }
}
