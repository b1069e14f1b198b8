using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Pieces of the minigames (chase the note, the mini-game end screen, the present screen), run on the engine stand-in's frame loop.
[Collection("Engine")]
public class MiniGameTests
{
    private static ChaseVoiceNoteLayoutSetup NewLayout()
    {
        var prefab = new GameObject("note bar", typeof(RectTransform)).GetComponent<RectTransform>();
        var layout = new GameObject("chased notes", typeof(RectTransform)).AddComponent<ChaseVoiceNoteLayoutSetup>();
        layout.ElementPrefab = prefab;
        // The MIDI area shown: an octave from C4, over two seconds.
        layout.VisibleRect = new Rect(0f, 60f, 2f, 12f);
        return layout;
    }

    // Job: chase the note lays a melody out as bars, time across and pitch up, inside the area shown.
    [Fact]
    public void ChaseTheNoteLaysTheMelodyOutInTheVisibleArea()
    {
        EngineLoop.Reset();
        var layout = NewLayout();

        // C4 for the first second, F#4 for the next.
        layout.SetRectData(new List<Rect> { new Rect(0f, 60f, 1f, 1f), new Rect(1f, 66f, 1f, 1f) }.AsReadOnly(), false);

        var first = layout.GetElementAtIndex(0);
        var second = layout.GetElementAtIndex(1);
        Assert.Equal(new Vector2(0f, 0f), first.anchorMin);
        Assert.Equal(0.5f, first.anchorMax.x, 3);
        Assert.Equal(1f / 12f, first.anchorMax.y, 3);
        Assert.Equal(0.5f, second.anchorMin.x, 3);
        Assert.Equal(0.5f, second.anchorMin.y, 3);
        Assert.Null(layout.GetElementAtIndex(2));
    }

    // Rule: disposed bars are handed out again for the next step, and the old step's bars are gone.
    [Fact]
    public void ChaseTheNoteReusesDisposedBars()
    {
        EngineLoop.Reset();
        var layout = NewLayout();
        layout.SetRectData(new List<Rect> { new Rect(0f, 60f, 1f, 1f), new Rect(1f, 62f, 1f, 1f) }.AsReadOnly(), false);
        var bar = layout.GetElementAtIndex(1);
        int disposed = 0;

        layout.DisposeAllElements(element => disposed++);
        Assert.Equal(2, disposed);
        Assert.Null(layout.GetElementAtIndex(0));
        Assert.False(bar.gameObject.activeSelf);

        layout.SetRectData(new List<Rect> { new Rect(0f, 64f, 2f, 1f) }.AsReadOnly(), false);
        Assert.Same(bar, layout.GetElementAtIndex(0));
        Assert.True(bar.gameObject.activeSelf);
    }

    // Job: the mini-game end screen lights the earned stars one after another and leaves the rest dark.
    [Fact]
    public void EndScreenLightsTheEarnedStarsInTurn()
    {
        EngineLoop.Reset();
        var animator = new GameObject("end screen").AddComponent<MiniGamesEndScreenAnimator>();
        animator.Stars = new[] { new GameObject("star 1"), new GameObject("star 2"), new GameObject("star 3") };

        animator.PlayAnimations(2);
        Assert.False(animator.Stars[0].activeSelf);
        EngineLoop.Run(20); // a third of a second
        Assert.True(animator.Stars[0].activeSelf);
        Assert.False(animator.Stars[1].activeSelf);
        EngineLoop.Run(60);
        Assert.True(animator.Stars[1].activeSelf);
        Assert.False(animator.Stars[2].activeSelf);
    }

    // Rule: piano chord play with the instrument and the sheet shown together plays each chord it presents.
    [Fact]
    public void PianoChordPlayPresentsAChordWithItsSound()
    {
        EngineLoop.Reset();
        MiniGameMain.gameType = MiniGame.Content.Chord_Play;
        MiniGameMain.syllabus = Instrument.Piano;
        MiniGameMain.showInstrumentAndSheet = true;
        KeyboardFingerColor.CacheCurrentColorBlindnessMode();
        // The keyboard's prefab holds its white keys (three reach the chord).
        var items = EngineLoop.PrefabItems;
        EngineLoop.PrefabItems = new Dictionary<string, string[]> { { "MiniGame_Keyboard.whiteKeys", new string[3] }, { "MiniGame_Keyboard.whiteKeysHighlight", new string[3] } };
        var panel = new GameObject("panel").AddComponent<UIPanel>();
        var holder = new GameObject("holder");
        holder.transform.parent = new GameObject("frame").transform;
        holder.transform.parent.parent = panel.transform;
        new GameObject("present").transform.parent = holder.transform;
        EngineLoop.AddSceneComponent(holder.transform.GetChild(0).gameObject, typeof(MiniGamePresentMenu));
        var played = new List<string>();
        MiniGamePresentMenu.PlaySynthDelay_Sheet play = (delay, sheet) => played.Add(sheet.name);
        MiniGamePresentMenu.OnPlaySynthDelay_Sheet += play;
        try
        {
            var chord = new MiniGame.SheetNotes("C", "C", "g", new List<MiniGame.SheetNote> { new MiniGame.SheetNote("C", 4, "", 4), new MiniGame.SheetNote("E", 4, "", 4) }, false, null);
            // The chord play's logic hands the present screen the chord to show.
            ((MiniGameGeneralLogic.PresentAction<List<MiniGame.SheetNotes>>)typeof(MiniGameGeneralLogic)
                .GetField("OnShowPresent_Sheet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))(new List<MiniGame.SheetNotes> { chord });
            EngineLoop.Run(3);

            Assert.Equal(new[] { "C" }, played);
        }
        finally
        {
            MiniGamePresentMenu.OnPlaySynthDelay_Sheet -= play;
            EngineLoop.PrefabItems = items;
            MiniGameMain.showInstrumentAndSheet = false;
            MiniGameMain.syllabus = default(Instrument);
            MiniGameMain.gameType = 0;
            EngineLoop.Reset();
        }
    }
}
