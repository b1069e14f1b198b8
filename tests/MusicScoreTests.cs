using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MusicRepresentations;
using MusicScore;
using MusicXMLUtils.Structure;
using PhoneGuitarTab.Tablature.GuitarPro;
using Xunit;
using GpMeasure = PhoneGuitarTab.Tablature.GuitarPro.Measure;

// Scores, MusicXML, Guitar Pro and chords.
public class MusicScoreTests
{
    // A TAB part in standard tuning: rehearsal mark, metronome 100, an A minor chord symbol and three notes.
    const string TabMusicXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<!DOCTYPE score-partwise PUBLIC ""-//Recordare//DTD MusicXML 3.0 Partwise//EN"" ""http://www.musicxml.org/dtds/partwise.dtd"">
<score-partwise version=""3.0"">
  <part-list><score-part id=""P1""><part-name>Guitar</part-name></score-part></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes>
        <divisions>2</divisions>
        <key><fifths>0</fifths><mode>major</mode></key>
        <time><beats>4</beats><beat-type>4</beat-type></time>
        <clef><sign>TAB</sign><line>5</line></clef>
" + TestScores.StandardTuningTabStaff + @"      </attributes>
      <direction><direction-type><rehearsal>Intro</rehearsal></direction-type></direction>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>100</per-minute></metronome></direction-type></direction>
      <harmony><root><root-step>A</root-step></root><kind>minor</kind></harmony>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
      <note><pitch><step>C</step><octave>3</octave></pitch><duration>2</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>3</fret></technical></notations></note>
      <note><pitch><step>E</step><octave>3</octave></pitch><duration>4</duration><voice>1</voice><type>half</type>
        <notations><technical><string>4</string><fret>2</fret></technical></notations></note>
    </measure>
  </part>
</score-partwise>";

    static byte[] TabMusicXmlBytes => Encoding.UTF8.GetBytes(TabMusicXml);

    // (string, fret, MIDI pitch) of every note of a score, in order.
    static List<(int, int, int)> NotesOf(Score score) =>
        score.Parts[0].Measures.SelectMany(m => m.Notes).Where(n => !n.Rest)
            .Select(n => (n.StringAndFret.StringIndex, n.StringAndFret.Fret, n.NotePitch.GetRoundedMidiPitch())).ToList();

    static readonly List<(int, int, int)> TabNotes = new List<(int, int, int)> { (4, 0, 45), (4, 3, 48), (3, 2, 52) };

    // MusicXML text into a Score with tuning, tempo, rehearsal mark, harmony and tab notes.
    [Fact]
    public void MusicXmlIsReadIntoScore()
    {
        Score score = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes);

        var measure = score.Parts[0].Measures[0];
        Assert.Equal(new[] { 64, 59, 55, 50, 45, 40 }, score.GetStringTuning(0).OpenStringMidiNotes.ToArray());
        Assert.Equal("Intro", measure.RehearsalMark);
        Assert.Equal(100.0, measure.TempoChanges.Single().Item.BeatsPerMinute);
        Assert.Equal("Am", measure.MeasureElements.OfType<HarmonyEvent>().Single().Item.GetDisplayString());
        Assert.Equal(TabNotes, NotesOf(score));
        Assert.Equal(new[] { 0, 2, 4 }, measure.Notes.Select(n => n.OnsetTick).ToArray());
    }

    // The same document zipped as .mxl is unpacked and read; a score packs itself as .mxl.
    [Fact]
    public void MxlIsUnpackedAndPacked()
    {
        byte[] mxl = MusicScore.Utilities.CompressMusicXmlToMxl("score.xml", TabMusicXmlBytes);

        Score score = PrivarenMusicXmlParser.LoadCompressedMusicXml(mxl);

        Assert.Equal(TabNotes, NotesOf(score));
        Assert.Equal(TabNotes, NotesOf(PrivarenMusicXmlParser.LoadMusicXml(MusicScore.Utilities.ExtractMusicXmlFromCompressedMxl(score.GetFileData()))));
    }

    // A score writes itself back as MusicXML that reads into the same notes.
    [Fact]
    public void ScoreWritesMusicXmlThatReadsBack()
    {
        Score score = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes);

        Score again = PrivarenMusicXmlParser.LoadMusicXml(score.GetXmlBytes());

        Assert.Equal(TabNotes, NotesOf(again));
        Assert.Equal("Intro", again.Parts[0].Measures[0].RehearsalMark);
    }

    // A Guitar Pro 5 stream (and the same song as GP4 and GP3) is read into tracks, measures and beats.
    [Theory]
    [InlineData(5)]
    [InlineData(4)]
    [InlineData(3)]
    public void GuitarProIsRead(int version)
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong(version: version));

        Assert.Equal(version, file.Header.MajorVersion);
        Assert.Equal("Test Song", file.Header.Tablature.Title);
        Assert.Equal(90, file.Header.AdditionalInfo.Tempo);
        Track track = file.Body.Tracks.Single();
        Assert.Equal("Guitar", track.Name);
        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, GuitarProFileTool.GetTuningNotes(track));
        List<Beat> beats = GuitarProFileTool.GetAllBeatsFromTrack(file, 0);
        Assert.Equal(3, beats.Count);
        Assert.Equal("Am", beats[0].ChordDiagram.GetChordNameFromDiagram());
        Assert.Equal(new[] { 0, 1, 2 }, beats[0].Notes.Select(n => n.StringIndex).ToArray());
        Assert.Equal(PhoneGuitarTab.Tablature.GuitarPro.Duration.Half, beats[2].Duration);
        Assert.Equal(3, beats[2].Notes.Single().FretNumber);
        Assert.Equal(new[] { true, true, true, false, false, false, false }, beats[0].Strings);
        Assert.Equal(2f, beats[2].BeatDurationTo4thNotes());
    }

    // The reader's error paths: a bad header and an unknown version fail with the reader's texts.
    [Fact]
    public void GuitarProReaderRejectsBadHeaderAndVersion()
    {
        var badHeader = Assert.Throws<InvalidDataException>(() => GuitarProFileTool.ImportGuitarProData(new byte[] { 3, 65, 66 }));
        Assert.StartsWith("Unable to reader file header", badHeader.Message);

        byte[] unknownVersion = Gp5Writer.SmallSong();
        Encoding.ASCII.GetBytes("v6.00").CopyTo(unknownVersion, 20);
        var badVersion = Assert.Throws<InvalidDataException>(() => GuitarProFileTool.ImportGuitarProData(unknownVersion));
        Assert.StartsWith("Unsupported file version", badVersion.Message);
    }

    // Guitar Pro -> Score -> MusicXML -> Score keeps the notes.
    [Fact]
    public void GuitarProToScoreToMusicXmlKeepsNotes()
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong());

        Score score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(file);
        Score again = PrivarenMusicXmlParser.LoadMusicXml(score.GetXmlBytes());

        var expected = new List<(int, int, int)> { (0, 0, 64), (1, 1, 60), (2, 2, 57), (4, 0, 45), (5, 3, 43) };
        Assert.Equal(expected, NotesOf(score));
        Assert.Equal(expected, NotesOf(again));
        Assert.Equal("Am", again.Parts[0].Measures[0].MeasureElements.OfType<HarmonyEvent>().Single().Item.GetDisplayString());
    }

    // Repeats and alternative endings unroll in play order.
    [Fact]
    public void RepeatsUnrollInPlayOrder()
    {
        var measures = new[]
        {
            new GpMeasure { BeginRepeat = true },
            new GpMeasure { NumberAltEnding = 1, NumberOfRepetitions = 1 },
            new GpMeasure { NumberAltEnding = 2 },
            new GpMeasure()
        };

        var order = RepeatsResolver.RolloutMeasureIndices(measures, new AddInfo.DirectionMeasures()).ToArray();

        Assert.Equal(new[] { 0, 1, 0, 2, 3 }, order);
    }

    // A chord name maps to its kind and the kind back to the name's suffix.
    [Fact]
    public void ChordNameMapsToKindAndBack()
    {
        Assert.Equal(KindValue.MinorSeventh, GuitarProToMusicScoreConverter.GetChordKindForChordName("F#m7"));
        Assert.Equal(KindValue.SuspendedFourth, GuitarProToMusicScoreConverter.GetChordKindForChordName("Dsus4"));
        Assert.Equal("m7", KindValue.MinorSeventh.GetChordTypeString());
        var harmony = new MusicScore.Harmony(KindValue.MinorSeventh, Step.F.CreateRoot(1), null);
        Assert.Equal("F#m7", harmony.GetDisplayString());
    }

    // With DetectChordsAndAddDiagrams: a chord shape is looked up in the chord library and named on its beat.
    [Fact]
    public void ChordShapesAreDetectedAndNamed()
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong(withChordName: false));

        GuitarProFileTool.DetectChordsAndAddDiagrams(file);

        var beats = GuitarProFileTool.GetAllBeatsFromTrack(file, 0);
        Assert.Equal("Am", beats[0].ChordDiagram.GetChordNameFromDiagram());
        Assert.Equal(new[] { 0, 1, 2, 2, 0, -1 }, beats[0].ChordDiagram.Frets);
        Assert.Null(beats[1].ChordDiagram);
        Assert.Equal(new[] { "Am" }, GuitarProFileTool.GetUniqueNoteGroups(file, 0, 0, 0).Select(b => b.ChordDiagram.Name).ToArray());

        // A soprano ukulele's Cmaj7 (strings A E C G) takes B on the A string, not C7's B flat.
        var uke = new TabFrets(new MusicScore.Harmony(KindValue.MajorSeventh, Step.C.CreateRoot(), null));
        for (int i = 0; i < 4; i++) uke.AddNote(new StringAndFret(i, 0));
        Assert.True(ChordLibrary.ModifyChordFretsBasedOnTabFretHarmony(uke, new StringTuning(69, 64, 60, 67)));
        Assert.Equal(new[] { 2, 0, 0, 0 }, uke.Notes.Select(n => n.StringAndFret.Fret).ToArray());
    }

    // The score's time grid places beats by the metronome mark (100 BPM: 0.6 s a quarter).
    [Fact]
    public void TimeGridFollowsTempo()
    {
        Score score = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes);

        ScoreTimeGrid grid = score.CreateTimeGrid(null);

        Assert.Equal(1.2, grid.FromScorePosition(0, 2).TotalSeconds, 6);
        Assert.Equal(2.0, grid.ToBeats(TimeSpan.FromSeconds(1.2)), 6);
    }

    // Region annotations and exercise annotations are parsed.
    [Fact]
    public void AnnotationsAreParsed()
    {
        Assert.Equal(ScoreRegionType.ArpeggioAreaWithDiagram, ChordRegionAnnotations.AnnotationParser.GetRegionType("[Am"));
        Assert.True(ChordRegionAnnotations.AnnotationParser.IsRegionEnd("Am}"));
        Assert.Equal("Am", ChordRegionAnnotations.AnnotationParser.RemoveStrummingRegionAnnotations("{Am}"));

        var annotations = ExerciseAnnotation.Parse(new[] { "0.5 /pause/", "bad line here", "x /y", "1 /showimage guitar_neck" }, TimeSpan.FromSeconds(1)).ToList();

        Assert.Equal(2, annotations.Count);
        Assert.Equal(TimeSpan.FromSeconds(31), annotations[0].Time);
        Assert.True(annotations[0].IsAutoPauseAnnotation());
        Assert.Equal("/showimage guitar_neck", annotations[1].Annotation);
    }

    // A Guitar Pro document serves the score interfaces (sections, tuning, chroma notes).
    [Fact]
    public void GuitarProFileServesScoreInterfaces()
    {
        MusicRepresentations.IScore file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong());

        Assert.Single(file.CreateTimeSections(null));
        Assert.Equal(new[] { 0 }, file.RolledOutMeasureIndices());
        var notes = file.Tracks().Single().NotesForMeasure(0).ToList();
        Assert.Equal(new[] { PitchClass.E, PitchClass.C, PitchClass.A, PitchClass.A, PitchClass.G }, notes.Select(n => n.PitchClass).ToArray());
        Assert.Equal(new[] { 0f, 0f, 0f, 1f, 2f }, notes.Select(n => n.Onset).ToArray());
        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, file.GetTuningNotes(0));
    }

    // The tab editor's model turns a default empty score into tab measures and back into a score.
    [Fact]
    public void TabModelBuildsScoreFromTabEvents()
    {
        Score empty = MusicScore.Utilities.CreateDefaultEmptyScore(2);
        MusicScoreTab tab = MusicScoreTab.ConvertFromPart(empty.Parts[0]);
        var frets = new TabFrets();
        frets.AddNote(new StringAndFret(4, 0));
        frets.AddNote(new StringAndFret(3, 2));

        tab.Insert(new TabEvent(0, tab.TicksPerQuarter, frets));
        Score score = tab.ConvertToScore();

        Assert.Equal(2, score.Parts[0].Measures.Count);
        Assert.Equal(new List<(int, int, int)> { (4, 0, 45), (3, 2, 52) }, NotesOf(score));
    }

    // The tab's measures are fitted to the length of the analysed audio (120 BPM, 4/4: 2 s a measure).
    [Fact]
    public void TabMeasuresFitAudioLength()
    {
        MusicScoreTab tab = MusicScoreTab.ConvertFromPart(MusicScore.Utilities.CreateDefaultEmptyScore(2).Parts[0]);
        var grid = new MusicScoreTimeGrid(tab.ConvertToScore());

        Assert.Equal(2, tab.RecalculateMeasureStartTicksForTabMeasureLength(TimeSpan.FromSeconds(7), grid));
        Assert.Equal(4, tab.TabMeasures.Count);

        tab.CleanupMeasuresPastAudioAnalysisLength(TimeSpan.FromSeconds(3), grid);
        Assert.Equal(2, tab.TabMeasures.Count);
    }

    // The chord chart lists the section's measures with their chord symbols.
    [Fact]
    public void ChordChartListsSectionChords()
    {
        Score score = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes);

        var songParts = ChordChart.GetSongParts(score.CreateTimeSections(null), score.Parts[0].Measures.ToList(), score.Parts[0]);

        var part = songParts.Single();
        Assert.Equal("Intro", part.Title);
        Assert.Equal("Am", part.Measures[0].Chords[0].Name);
        Assert.Equal(0f, part.Measures[0].Chords[0].Beat);
    }

    // A first measure longer than the next is no pickup, and a chord between weak beats is
    // not rounded up onto the next beat's other chord (3/4: beats 1 and 2 are weak).
    [Fact]
    public void ChordChartKeepsLongFirstMeasureAndOffBeatChord()
    {
        string Chord(string root, int duration, int tabString, int fret) =>
            $"<harmony><root><root-step>{root}</root-step></root><kind>major</kind></harmony>" +
            $"<note><pitch><step>C</step><octave>3</octave></pitch><duration>{duration}</duration><voice>1</voice>" +
            $"<notations><technical><string>{tabString}</string><fret>{fret}</fret></technical></notations></note>";
        string xml = TestScores.TabMeasureHead + "<direction><direction-type><rehearsal>Verse</rehearsal></direction-type></direction>" +
            Chord("A", 4, 5, 0) + "</measure><measure number=\"2\"><attributes><divisions>2</divisions><time><beats>3</beats><beat-type>4</beat-type></time></attributes>" +
            Chord("A", 3, 5, 0) + Chord("C", 1, 5, 3) + Chord("G", 2, 6, 3) + "</measure><measure number=\"3\">" +
            Chord("A", 6, 5, 0) + "</measure></part></score-partwise>";
        Score score = PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml));

        var part = ChordChart.GetSongParts(score.CreateTimeSections(null), score.Parts[0].Measures.ToList(), score.Parts[0]).Single();

        Assert.Equal(new[] { "A A A A", "A C G", "A A A" }, part.Measures.Select(m => string.Join(" ", m.Chords.Select(c => c.Name))).ToArray());
    }

    // Guitar Pro lyrics are placed on the beats and followed by a cursor.
    [Fact]
    public void GuitarProLyricsFollowPlayback()
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong(lyrics: "la lo li"));
        ScoreTimeGrid grid = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(file).CreateTimeGrid(null);

        GpLyricsCursor cursor = GpLyrics.Make(file).MakeLyricsCursor(grid);
        var start = cursor.UpdateTimePosition(TimeSpan.FromSeconds(0.1));
        var third = cursor.UpdateTimePosition(TimeSpan.FromSeconds(1.5));

        Assert.True(start.CurrentPhraseActive);
        Assert.Equal("la", start.CurrentPhraseChanges.Value.Highlighted.Trim());
        Assert.Equal("la lo li", third.CurrentPhraseChanges.Value.Highlighted.Trim());
    }

    // The tempo track and the music score grid place beats by tempo; alignment JSON moves the grid to the audio.
    [Fact]
    public void TempoTrackAndAlignedGridFollowTempo()
    {
        Score score = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes);
        var measures = score.Parts[0].Measures.Cast<ITimeSignature>().ToList();

        TempoTrack track = TempoTrack.CreateTempoTrack(measures, score.CreateTimeGrid(null));
        var musicGrid = new MusicScoreTimeGrid(score);
        const string json = "{\"alignerVersion\":\"0.2\",\"data\":{\"measureIndexes\":[0],\"measureStartTimesInAudioSec\":[0.5],\"alignmentConfidences\":[1.0]}}";
        var alignment = (AlignmentMetaData)new AlignmentConverter().ReadJson(
            new Newtonsoft.Json.JsonTextReader(new StringReader(json)), typeof(AlignmentMetaData), null, Newtonsoft.Json.JsonSerializer.CreateDefault());

        int firstBeat = track.GetBeatIndex(TimeSpan.Zero);
        Assert.Equal(new[] { 0.0, 0.6, 1.2, 1.8, 2.4 }, Enumerable.Range(firstBeat, 5).Select(i => Math.Round(track.BeatPositions[i].TotalSeconds, 6)).ToArray());
        Assert.Equal(TimeSpan.FromSeconds(2.4), track.FindNearestAtMeasureStartTime(TimeSpan.FromSeconds(2.0)));
        Assert.Equal(1.2, musicGrid.GetAudioTimeForMusicScoreTime(0, 2.0).TotalSeconds, 6);
        Assert.Equal(1.7, score.CreateTimeGrid(alignment).FromScorePosition(0, 2).TotalSeconds, 6);
    }

    // Alignment regenerated from the grid for an alignment that starts at measure 2 keeps each measure's own start.
    [Fact]
    public void RegeneratedAlignmentKeepsMeasureStarts()
    {
        Score score = MusicScore.Utilities.CreateDefaultEmptyScore(4);
        var grid = new MusicScoreTimeGrid(score);
        var existing = new AlignmentMetaData(new[] { 2, 3 }, new[] { 0f, 0f }, new[] { 1f, 1f });

        AlignmentMetaData regenerated = MusicScoreAlignmentUtility.GenerateAlignmentMetaData(score, existing, grid);

        Assert.Equal(new[] { 2, 3 }, regenerated.measureIndexes);
        Assert.Equal((float)grid.GetAudioTimeForMusicScoreTime(2, 0).TotalSeconds, regenerated.measureStartTimesInAudioSec[0], 4);
        Assert.NotEqual(0f, regenerated.measureStartTimesInAudioSec[0]);
    }

    // A second staff added in a later measure takes the first staff's key and the default clef; an
    // accidental that differs from the one already in force is shown and then kept in force.
    [Fact]
    public void MeasureKeysClefsAndAccidentals()
    {
        const string rest = "<note><rest/><duration>4</duration><voice>1</voice><type>whole</type></note>";
        string xml = @"<?xml version=""1.0"" encoding=""UTF-8""?><score-partwise version=""3.0"">
  <part-list><score-part id=""P1""><part-name>Piano</part-name></score-part></part-list><part id=""P1"">
  <measure number=""1""><attributes><divisions>1</divisions><key><fifths>2</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time>
  <clef><sign>G</sign><line>2</line></clef></attributes>" + rest + @"</measure>
  <measure number=""2""><attributes><staves>2</staves></attributes>" + rest + "</measure></part></score-partwise>";

        var second = PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml)).Parts[0].Measures[1];

        Assert.Equal(2, second.StartKeys[1].Fifths);
        Assert.Equal(ClefSign.F, second.StartClefs[1].Sign);
        // In D major (F sharp in force): F flat shows a flat, the F sharp after it a sharp again.
        var notes = new[] { -1, 1, 1 }.Select(alter => MusicXmlFactory.CreatePitchedNote(new Pitch(Step.F, 4, alter), 1, new NotationDuration(NoteTypeValue.Quarter), false)).ToList();
        MusicScore.Measure.GenerateAccidentals(2, notes);
        Assert.Equal(new AccidentalValue?[] { AccidentalValue.Flat, AccidentalValue.Sharp, null }, notes.Select(n => n.Accidental?.Value).ToArray());
    }

    // Strum arrows are detected from the timing of a chord, parsed from bow marks, or switched off.
    [Fact]
    public void StrumDirectionIsDetectedParsedOrOff()
    {
        var notes = PrivarenMusicXmlParser.LoadMusicXml(TabMusicXmlBytes).Parts[0].Measures[0].Notes.Take(2).ToList();

        var mode = StrummingDirectionLoader.GetDetectionModeFromMeasureNotes(notes);

        Assert.Equal(StrummingDirectionLoader.DetectionMode.Basic, mode);
        Assert.Equal(StrumDirection.Down, StrummingDirectionLoader.GetStrumDirection(notes, mode, StrummingDisplayMode.Detect));
        Assert.Null(StrummingDirectionLoader.GetStrumDirection(notes, mode, StrummingDisplayMode.Parse));
        Assert.Null(StrummingDirectionLoader.GetStrumDirection(notes, mode, StrummingDisplayMode.Off));
    }

    // A Guitar Pro bend goes through MusicXML bends (BendFactory) and comes back; tunings compare by transposition; frets.
    [Fact]
    public void BendSurvivesMusicXmlAndTuningsCompare()
    {
        GpFile file = GuitarProFileTool.ImportGuitarProData(Gp5Writer.SmallSong(bendLastNote: true));

        Score score = PrivarenMusicXmlParser.LoadMusicXml(GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(file).GetXmlBytes());

        var bend = score.Parts[0].Measures[0].Notes.Last().Bend;
        Assert.Equal(BendType.Bend, bend.Type);
        Assert.Equal(100, bend.GetMaxBendPointValue());
        Assert.Equal(-2, TuningChanger.GetSingleTuningTransposeSemitones(new[] { 64, 59, 55, 50, 45, 40 }, new[] { 62, 57, 53, 48, 43, 38 }));
        Assert.Null(TuningChanger.GetSingleTuningTransposeSemitones(new[] { 64, 59, 55, 50, 45, 40 }, new[] { 64, 59, 55, 50, 45, 38 }));
        Assert.False(new sbyte[] { 64, 59, 55, 50, 45, 40 }.IsNotesInAlternativeTuning(Instrument.Guitar));
        Assert.True(new sbyte[] { 64, 59, 55, 50, 45, 38 }.IsNotesInAlternativeTuning(Instrument.Guitar));
        IFrets frets = new TempFrets(new sbyte[] { -1, 3, 0, 2, -1, -1 });
        Assert.Equal(1, frets.GetFirstActiveStringIndex());
        Assert.Equal(3, frets.GetLastActiveStringIndex());
        Assert.Equal((sbyte)0, frets.SmallestDefinedFret());
    }

    /// <summary>Writes minimal Guitar Pro documents (5.00, or 4.06/3.00): one six-string track, one 4/4 measure.</summary>
    static class Gp5Writer
    {
        public static byte[] SmallSong(bool withChordName = true, string lyrics = null, bool bendLastNote = false, int version = 5)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            bool gp5 = version == 5;
            ByteSizeString(w, version == 5 ? "FICHIER GUITAR PRO v5.00" : version == 4 ? "FICHIER GUITAR PRO v4.06" : "FICHIER GUITAR PRO v3.00", 30);
            foreach (var text in gp5 ? new[] { "Test Song", "", "Artist", "", "", "", "", "", "" } : new[] { "Test Song", "", "Artist", "", "", "", "", "" })
            {
                IntByteSizeString(w, text);
            }
            w.Write(0); // notice lines
            if (!gp5) w.Write((byte)0); // triplet feel
            if (version >= 4)
            {
                w.Write(lyrics != null ? 1 : 0); // lyrics track
                for (int i = 0; i < 5; i++)
                {
                    string line = i == 0 && lyrics != null ? lyrics : "";
                    w.Write(1);
                    w.Write(line.Length);
                    w.Write(Encoding.ASCII.GetBytes(line));
                }
            }
            if (gp5)
            {
                for (int i = 0; i < 7; i++) w.Write(0); // page setup
                w.Write((short)0);
                for (int i = 0; i < 10; i++) IntByteSizeString(w, "");
                IntByteSizeString(w, "Moderate");
            }
            w.Write(90); // tempo
            if (gp5) { w.Write((sbyte)0); w.Write(0); } // key, octave
            else { w.Write(0); if (version == 4) w.Write((sbyte)0); }
            for (int i = 0; i < 64; i++)
            {
                w.Write(24); // nylon guitar
                w.Write(new byte[] { 13, 8, 0, 0, 0, 0, 0, 0 });
            }
            if (gp5)
            {
                for (int i = 0; i < 19; i++) w.Write((short)-1); // directions
                w.Write(0); // master reverb
            }
            w.Write(1); // measures
            w.Write(1); // tracks
            // measure header: 4/4
            w.Write((byte)0x03); w.Write((sbyte)4); w.Write((sbyte)4);
            if (gp5)
            {
                w.Write(new byte[4]); // beam groups
                w.Write((byte)0); // no alternative ending
                w.Write((byte)0); // triplet feel
            }
            // track
            if (gp5) w.Write((byte)0);
            w.Write((byte)0);
            ByteSizeString(w, "Guitar", 40);
            w.Write(6);
            foreach (var note in new[] { 64, 59, 55, 50, 45, 40, 0 }) w.Write(note);
            w.Write(1); w.Write(1); w.Write(2); w.Write(24); w.Write(0);
            w.Write(new byte[] { 255, 0, 0, 0 });
            if (gp5)
            {
                w.Write(new byte[44]); // track display and sound settings
                w.Write(new byte[2]);
            }
            // voice 1: Am chord (strings 1-3), A2 on string 5, G2 on string 6 (half note)
            w.Write(3);
            Beat(w, version, 0, withChordName ? "Am" : null, withChordName ? new[] { (0, 0), (1, 1), (2, 2) } : new[] { (0, 0), (1, 1), (2, 2), (3, 2), (4, 0) });
            Beat(w, version, 0, null, new[] { (4, 0) });
            Beat(w, version, -1, null, new[] { (5, 3) }, bendLastNote);
            if (gp5)
            {
                w.Write(0); // voice 2
                w.Write((byte)0); // line break
            }
            return stream.ToArray();
        }

        static void Beat(BinaryWriter w, int version, sbyte duration, string chordName, (int stringIndex, int fret)[] notes, bool bend = false)
        {
            w.Write((byte)(chordName != null ? 0x02 : 0x00));
            w.Write(duration);
            if (chordName != null && version < 5)
            {
                // old chord format: name, base fret, six frets
                if (version == 3) w.Write(0); else w.Write((byte)0);
                IntByteSizeString(w, chordName);
                w.Write(1);
                foreach (var fret in new[] { 0, 1, 2, 2, 0, -1 }) w.Write(fret);
            }
            else if (chordName != null)
            {
                w.Write(new byte[17]);
                ByteSizeString(w, chordName, 21);
                w.Write(new byte[4]);
                w.Write(1);
                foreach (var fret in new[] { 0, 1, 2, 2, 0, -1, -1 }) w.Write(fret);
                w.Write(new byte[32]);
            }
            byte strings = 0;
            foreach (var n in notes) strings |= (byte)(1 << (6 - n.stringIndex));
            w.Write(strings);
            foreach (var n in notes.OrderBy(n => n.stringIndex))
            {
                w.Write((byte)(bend ? 0x28 : 0x20)); // note type and fret (and effects)
                w.Write((byte)1);
                w.Write((sbyte)n.fret);
                if (version == 5) w.Write((byte)0);
                if (bend)
                {
                    // a whole-tone bend reached half-way through the note and held
                    w.Write((byte)0x01); w.Write((byte)0);
                    w.Write((sbyte)1); w.Write(100); w.Write(3);
                    foreach (var (position, value) in new[] { (0, 0), (30, 100), (60, 100) }) { w.Write(position); w.Write(value); w.Write((byte)0); }
                }
            }
            if (version == 5) w.Write((short)0);
        }

        static void ByteSizeString(BinaryWriter w, string text, int size)
        {
            w.Write((byte)text.Length);
            var field = new byte[size];
            Encoding.ASCII.GetBytes(text).CopyTo(field, 0);
            w.Write(field);
        }

        static void IntByteSizeString(BinaryWriter w, string text)
        {
            w.Write(text.Length + 1);
            w.Write((byte)text.Length);
            w.Write(Encoding.ASCII.GetBytes(text));
        }
    }
}
