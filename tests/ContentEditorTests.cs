using System.Collections.Generic;
using System.Linq;
using MusicScore;
using UnityEngine;
using Xunit;

// The song editor: the score alignment kept in step with bars added or
// removed in the tab editor, and the smoothing of the pitch line.
public class ContentEditorTests
{
    static MusicScoreTab TabWithMeasures(int count)
    {
        var tab = new MusicScoreTab(96, StringTuning.GetStandardGuitarTuning(), "Guitar");
        for (int i = 0; i < count; i++)
        {
            tab.TabMeasures.Add(new TabMeasure(new TimeSignature(4, 4)) { MeasureStartTick = i * 384 });
        }
        return tab;
    }

    // Job: two bars added after three aligned ones (2 s a bar) get start times at the same pace.
    [Fact]
    public void AddedBarsContinueTheAlignmentAtItsPace()
    {
        var alignment = new AlignmentMetaData(new[] { 0, 1, 2 }, new[] { 1f, 3f, 5f }, new[] { 1f, 1f, 1f });

        var adjusted = ScoreDataAdjuster.AdjustMeasures(TabWithMeasures(5), alignment);

        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, adjusted.measureIndexes);
        Assert.Equal(new[] { 1f, 3f, 5f, 7f, 9f }, adjusted.measureStartTimesInAudioSec);
        Assert.Equal(new[] { 1f, 1f, 1f, 0f, 0f }, adjusted.alignmentConfidences);
    }

    [Fact]
    public void RemovedBarsLeaveTheAlignmentAndNoAlignmentStaysNone()
    {
        var alignment = new AlignmentMetaData(new[] { 0, 1, 2 }, new[] { 1f, 3f, 5f }, new[] { 1f, 1f, 1f });

        var adjusted = ScoreDataAdjuster.AdjustMeasures(TabWithMeasures(2), alignment);

        Assert.Equal(new[] { 0, 1 }, adjusted.measureIndexes);
        Assert.Equal(new[] { 1f, 3f }, adjusted.measureStartTimesInAudioSec);
        Assert.Null(ScoreDataAdjuster.AdjustMeasures(TabWithMeasures(2), null));
    }

    // An alignment running past a three-bar tab keeps the entries of all three bars, the last one too.
    [Fact]
    public void AlignmentPastTheTabKeepsTheLastBar()
    {
        var alignment = new AlignmentMetaData(new[] { 0, 1, 2, 3 }, new[] { 1f, 3f, 5f, 7f }, new[] { 1f, 1f, 1f, 1f });

        var corrected = MusicScoreAlignmentUtility.CorrectScoreByFrameSelection(TabWithMeasures(3), alignment);

        Assert.Equal(new[] { 0, 1, 2 }, corrected.measureIndexes);
        Assert.Equal(new[] { 1f, 3f, 5f }, corrected.measureStartTimesInAudioSec);
    }

    // Job: bars 2 and 3 removed in the tab editor (one after the other, as the editor does) take their notes
    // with them; the note of bar 4 moves up two bars.
    [Fact]
    public void RemovedBarsTakeTheirNotesAndLaterNotesMoveUp()
    {
        var tab = TabWithMeasures(5);
        foreach (int tick in new[] { 400, 800, 1200 })
        {
            tab.Insert(new TabEvent(tick, 96, new TabFrets()));
        }

        foreach (var measure in new[] { tab.TabMeasures[1], tab.TabMeasures[2] })
        {
            tab.Remove(measure);
        }

        Assert.Equal(new[] { 432 }, tab.TabEvents.Select(e => e.OnsetTick).ToArray());
        Assert.Equal(new[] { 0, 384, 768 }, tab.TabMeasures.Select(m => m.MeasureStartTick).ToArray());
    }

    // The tab editor takes its instrument from the tab's MIDI program (MusicXML numbers from 1).
    [Fact]
    public void TabInstrumentComesFromItsMidiProgram()
    {
        Assert.Equal(Instrument.Bass, TabEditorUtility.GetDominantMusicInstrumentType(new MusicXMLUtils.Structure.MidiInstrument { MidiProgram = "34" }));
        Assert.Equal(Instrument.Guitar, TabEditorUtility.GetDominantMusicInstrumentType(new MusicXMLUtils.Structure.MidiInstrument { MidiProgram = "25" }));
        Assert.Equal(Instrument.Guitar, TabEditorUtility.GetDominantMusicInstrumentType(null));
    }

    // Job: the pitch line is drawn through a curve that starts and ends at the first and last
    // control points of each Bézier segment.
    [Fact]
    public void SplineRunsThroughTheEndsOfItsCurves()
    {
        var spline = new Spline { SegmentsPerCurve = 4 };
        spline.SetControlPoints(new[] { new Vector2(0, 0), new Vector2(1, 2), new Vector2(2, 2), new Vector2(3, 0) });

        List<Vector2> points = spline.GetDrawingPoints0();

        Assert.Equal(5, points.Count);
        Assert.Equal(new Vector2(0, 0), points[0]);
        Assert.Equal(new Vector2(3, 0), points[4]);
        Assert.Equal(1.5f, points[2].x, 3);
        Assert.Equal(1.5f, points[2].y, 3);
    }
}
