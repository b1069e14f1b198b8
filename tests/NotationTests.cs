using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MusicXMLUtils.Structure;
using UniRx;
using Xunit;

// The notation views: the song annotations that drive the tab view (string highlight), the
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

    // One measure of a part: a rehearsal mark and a whole note (one division a quarter, 4/4).
    static string Measure(int number, string mark, string step, int octave) =>
        "<measure number=\"" + number + "\">" + (number == 1 ? "<attributes><divisions>1</divisions><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>" : "")
        + "<direction><direction-type><rehearsal>" + mark + "</rehearsal></direction-type></direction>"
        + "<note><pitch><step>" + step + "</step><octave>" + octave + "</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type></note></measure>";

    // Job: the random mixdown of a MusicXML exercise plays each section from its chosen part, in
    // one part (XmlExerciseData.MixDown); the source score stays as it was.
    [Fact]
    public void MixdownTakesEachSectionFromItsPart()
    {
        string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><score-partwise version=\"3.0\"><part-list>"
            + "<score-part id=\"P1\"><part-name>Low</part-name></score-part><score-part id=\"P2\"><part-name>High</part-name></score-part></part-list>"
            + "<part id=\"P1\">" + Measure(1, "A", "C", 4) + Measure(2, "B", "D", 4) + "</part>"
            + "<part id=\"P2\">" + Measure(1, "A", "E", 5) + Measure(2, "B", "F", 5) + "</part></score-partwise>";
        MusicScore.Score score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml));
        List<MusicScoreTimeSection> sections = score.CreateTimeSections(null, 0);

        MusicScore.Score mixed = MusicScoreTimeSection.MixdownTracksFromSections(score, sections, new List<int> { 1, 0 });

        Assert.Equal(new[] { "A", "B" }, sections.Select(section => section.SectionId));
        Assert.Single(mixed.Parts);
        Assert.Equal(new[] { 76, 62 }, mixed.Parts[0].Measures.SelectMany(m => m.Notes).Select(n => (int)n.NotePitch.GetRoundedMidiPitch()));
        Assert.Equal(2, score.Parts.Count);
    }

    // The sung pitch line in G major (F# on the F line): it climbs evenly from E (64) to F natural (65),
    // a half step below the F line, with no jump when it reaches F.
    [Fact]
    public void PitchLineClimbsEvenlyToANoteTheKeyAlters()
    {
        var go = new UnityEngine.GameObject("Staff");
        go.SetActive(false);
        var staff = go.AddComponent<Staff>();
        var flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        typeof(Staff).GetProperty("PreviouslySetKeySignatureFifths").SetValue(staff, (int?)1);
        typeof(Staff).GetProperty("CenterStaffLinePitch").SetValue(staff, new Pitch(Step.B, 4));
        typeof(Staff).GetProperty("VerticalPixelsPerStep").SetValue(staff, 10f);
        var curve = go.AddComponent<PitchCurve>();
        var screenY = typeof(PitchCurve).GetMethod("GetScreenYPositionFromMidiNote", flags);
        Func<float, float> y = midi => (float)screenY.Invoke(curve, new object[] { staff, midi, null });

        Assert.Equal(-35f, y(65f), 3);
        Assert.Equal(-37.5f, y(64.5f), 3);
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
