using System;
using System.Collections.Generic;
using MusicXMLUtils.Structure;
using UniRx;
using Xunit;

// Part 005's notation views: the song annotations that drive the tab view (string highlight), the
// music-font glyphs of the sheet music, and the easing of the voice camera.
public class NotationTests
{
    static List<int?> Collect(Subject<int?> subject)
    {
        var highlighted = new List<int?>();
        subject.Subscribe(value => highlighted.Add(value));
        return highlighted;
    }

    // Job: "/highlightstring N" highlights string N once playback reaches it, a later one replaces
    // it, and a reset clears the highlight; other annotations are not this processor's.
    [Fact]
    public void SongAnnotationHighlightsAStringFromItsTimeOn()
    {
        var subject = new Subject<int?>();
        var processor = new StringHighlightAnnotationProcessor(subject);
        var highlighted = Collect(subject);
        processor.ParseAnnotations(new List<ExerciseAnnotation>
        {
            new ExerciseAnnotation("/showball", TimeSpan.FromSeconds(0.5)),
            new ExerciseAnnotation("/highlightstring 6", TimeSpan.FromSeconds(1)),
            new ExerciseAnnotation("/highlightstring 2", TimeSpan.FromSeconds(3)),
        });

        processor.Update(TimeSpan.FromSeconds(0.8));
        processor.Update(TimeSpan.FromSeconds(1.5));
        processor.Update(TimeSpan.FromSeconds(3.2));
        processor.Reset();

        Assert.Equal(new int?[] { 6, 2, null }, highlighted);
    }

    [Fact]
    public void UnreadableStringNumberHighlightsNothing()
    {
        var subject = new Subject<int?>();
        var processor = new StringHighlightAnnotationProcessor(subject);
        var highlighted = Collect(subject);
        processor.ParseAnnotations(new List<ExerciseAnnotation> { new ExerciseAnnotation("/highlightstring top", TimeSpan.FromSeconds(1)) });

        processor.Update(TimeSpan.FromSeconds(2));

        Assert.Equal(new int?[] { null }, highlighted);
    }

    // The sheet music draws an octave shift from the MusicXML element: its direction and size.
    [Fact]
    public void OctaveShiftGlyphFollowsDirectionAndSize()
    {
        Assert.Equal("G", MusicalScoreGlyphs.GetOctaveShiftGlyph(new OctaveShift { Type = UpDownStopContinue.Up, Size = "15" }));
        Assert.Equal("B", MusicalScoreGlyphs.GetOctaveShiftGlyph(new OctaveShift { Type = UpDownStopContinue.Down }));
        Assert.Equal(string.Empty, MusicalScoreGlyphs.GetOctaveShiftGlyph(new OctaveShift { Type = UpDownStopContinue.Stop }));
        Assert.Throws<NotImplementedException>(() => MusicalScoreGlyphs.GetOctaveShiftGlyph(new OctaveShift { Type = UpDownStopContinue.Up, Size = "22" }));
    }

    // The voice camera glides between pages: slow start, fast middle, slow end, from 0 to 1.
    [Fact]
    public void CameraEasingRunsFromZeroToOneThroughTheMiddle()
    {
        Assert.Equal(0.0, MathExtensions.GetSigmoid(0.0, 4.0), 9);
        Assert.Equal(0.5, MathExtensions.GetSigmoid(0.5, 4.0), 9);
        Assert.Equal(1.0, MathExtensions.GetSigmoid(1.0, 4.0), 9);
        Assert.True(MathExtensions.GetSigmoid(0.1, 4.0) < 0.1);
        Assert.True(MathExtensions.GetSigmoid(0.6, 4.0) - MathExtensions.GetSigmoid(0.5, 4.0) > 0.1);
    }
}
