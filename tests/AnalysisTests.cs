using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Drasaren.MeterTracker;
using Drasaren.WelEvaluator;
using MusicScore;
using Privaren.Analysis;
using UnityEngine;
using Xunit;

// The audio analysis jobs. PrivarenDSP's stand-in detects nothing, so the inputs
// are built here: onset envelopes stored the way the stand-in reads them back, chroma series, scores.
[Collection("Engine")]
public class AnalysisTests : IDisposable
{
    const int SampleRate = 44100;
    // The meter tracker's envelope rate at 44100 Hz: two values per 512-sample hop.
    const float EnvelopeRate = 2f * SampleRate / 512;

    readonly List<string> files = new List<string>();

    public AnalysisTests() { EngineLoop.Reset(); }

    public void Dispose()
    {
        EngineLoop.Reset();
        foreach (var file in files)
            File.Delete(file);
    }

    // An onset envelope of four bands: a decaying pulse at every beat, stronger on every
    // beatsPerMeasure-th, stored as the stand-in reads it back (rate, bands, frames, values).
    Onsets.Result PulseTrain(float beatSeconds, int beatsPerMeasure, float seconds, float offsetSeconds = 0.1f)
    {
        const int bands = 4;
        int frames = (int)(seconds * EnvelopeRate);
        var values = new float[frames * bands];
        for (int beat = 0; ; beat++)
        {
            int start = (int)Math.Round((offsetSeconds + beat * beatSeconds) * EnvelopeRate);
            if (start >= frames)
                break;
            float height = beat % beatsPerMeasure == 0 ? 2f : 1f;
            for (int k = 0; k < 6 && start + k < frames; k++)
                for (int band = 0; band < bands; band++)
                    values[(start + k) * bands + band] = height * (float)Math.Pow(0.5, k);
        }
        string path = Path.Combine(Path.GetTempPath(), "onsets-" + Guid.NewGuid() + ".bin");
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(SampleRate);
            writer.Write(bands);
            writer.Write(frames);
            foreach (float v in values)
                writer.Write(v);
        }
        files.Add(path);
        return Onsets.Result.ReadFromFile(path);
    }

    // A one-part 4/4 score at 120 BPM: each measure holds four quarter notes of the given steps.
    static Score ScoreOf(params string[][] measures)
    {
        var xml = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0""><part-list><score-part id=""P1""><part-name>Piano</part-name></score-part></part-list><part id=""P1"">");
        for (int m = 0; m < measures.Length; m++)
        {
            xml.Append($"<measure number=\"{m + 1}\">");
            if (m == 0)
                xml.Append("<attributes><divisions>1</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>" +
                           "<direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type><sound tempo=\"120\"/></direction>");
            foreach (string step in measures[m])
                xml.Append($"<note><pitch><step>{step}</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>");
            xml.Append("</measure>");
        }
        xml.Append("</part></score-partwise>");
        return PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml.ToString()));
    }

    static readonly string[][] VerseMeasures = { new[] { "C", "C", "E", "E" }, new[] { "G", "G", "G", "G" }, new[] { "A", "B", "A", "B" }, new[] { "D", "D", "D", "F" } };
    static readonly string[][] ChorusMeasures = { new[] { "F", "A", "F", "A" }, new[] { "E", "E", "B", "B" }, new[] { "C", "D", "C", "D" }, new[] { "G", "E", "G", "E" } };

    // Verse, chorus, verse, chorus, and a closing measure.
    static Score SongScore() => ScoreOf(VerseMeasures.Concat(ChorusMeasures).Concat(VerseMeasures).Concat(ChorusMeasures).Concat(new[] { new[] { "C", "C", "C", "C" } }).ToArray());

    static float Median(IEnumerable<float> values)
    {
        var sorted = values.OrderBy(v => v).ToList();
        return sorted[sorted.Count / 2];
    }

    static IEnumerable<float> Intervals(IList<float> times) => times.Skip(1).Select((t, i) => t - times[i]);

    // The meter tracker finds the beat period of an onset envelope (150 BPM,
    // away from its prior of 0.55 s) and halves it into half-beats.
    [Fact]
    public void MeterTrackerFindsTheBeatPeriodOfAPulseTrain()
    {
        var onsets = PulseTrain(0.4f, 4, 30f);
        var tracker = new MeterTracker(onsets.SampleRate);

        float[] halfBeats = tracker.ExtractStabilizedHalfBeatTimes(null, onsets, null, 2f, 3f, 3f);

        Assert.InRange(Median(Intervals(tracker.iBeats)), 0.38f, 0.42f);
        Assert.InRange(Median(Intervals(halfBeats)), 0.19f, 0.21f);
        Assert.InRange(halfBeats.Last(), 29f, 30f);
    }

    // Measures, time signature and tempo guessed from the envelope and the note positions.
    [Fact]
    public void MeasureAlignmentGuessesMeterAndTempo()
    {
        var onsets = PulseTrain(0.5f, 4, 30f);
        var notes = Enumerable.Range(0, 59).Select(i => TimeSpan.FromSeconds(0.1 + 0.5 * i)).ToList();

        var measures = ConversionsToExercise.EstimateMeasureAlignment(onsets, notes);

        Assert.InRange(measures.AverageTempoBpm, 115, 125);
        Assert.Equal(2, measures.BeatSubdivision);
        Assert.Equal(4, measures.TimeSignature.Denominator);
        Assert.InRange(Median(Intervals(measures.MeasureStartPositions.Select(t => (float)t.TotalSeconds).ToList())),
                       0.5f * measures.TimeSignature.Numerator - 0.05f, 0.5f * measures.TimeSignature.Numerator + 0.05f);
    }

    // The repeats of a score are found from its chroma: the verse (measures 0-3) comes back at
    // measure 8.
    [Fact]
    public void StructureAnalysisFindsTheRepeatedVerse()
    {
        List<StructuralPart> parts = ScoreStructureAnalyzer.FindRepeatingParts(SongScore());

        Assert.NotNull(parts);
        Assert.Contains(parts, p => p.PrototypeStartMeasure == 0 && p.RepetitionStartMeasures.Contains(8));
    }

    // Rule: a score shorter than 8 measures has too little to compare.
    [Fact]
    public void StructureAnalysisNeedsEightMeasures()
    {
        Assert.Null(ScoreStructureAnalyzer.FindRepeatingParts(ScoreOf(VerseMeasures)));
    }

    // Every string and fret that sounds a note, then the cheapest way through a melody.
    [Fact]
    public void FretSelectionFindsPositionsAndTheSmoothestPath()
    {
        var tuning = StringTuning.GetStandardGuitarTuning();
        var positions = new[] { 64, 65, 67 }.Select(midi => PitchToFrets.GetPossiblePositionsOnFretboard(midi, tuning).ToList()).ToList();

        List<StringAndFret> path = PitchToFrets.SelectFrets(positions, PitchToFrets.GetDistance);

        Assert.Contains(positions[0], p => p.StringIndex == 1 && p.Fret == 5);
        Assert.Equal(3, path.Count);
        Assert.All(path, p => Assert.Equal(path[0].StringIndex, p.StringIndex));
        Assert.Equal(new[] { 1, 3 }, new[] { path[1].Fret - path[0].Fret, path[2].Fret - path[0].Fret });
        Assert.Equal(new[] { 0, 12 }, PitchToFrets.GetPossiblePositionsOnFretboard(PitchClass.G, tuning, 12)
                                                  .Where(p => p.StringIndex == 2).Select(p => p.Fret));
    }

    // Rule: of two ways through the same notes the cheaper one is taken, whatever the order they are offered in.
    [Fact]
    public void FretSelectionPrefersTheCheaperPath()
    {
        var far = new StringAndFret(1, 8);
        var near = new StringAndFret(0, 3);
        var layers = new List<List<StringAndFret>> { new List<StringAndFret> { far, near }, new List<StringAndFret> { new StringAndFret(2, 7), new StringAndFret(0, 5) } };

        List<StringAndFret> path = PitchToFrets.SelectFrets(layers, PitchToFrets.GetDistance);

        Assert.Equal(new[] { (0, 3), (0, 5) }, path.Select(p => (p.StringIndex, p.Fret)));
    }

    // Chord estimates stored as JSON read back into the estimator's chords.
    [Fact]
    public void ChordEstimatesReadBackFromJson()
    {
        const string json = "[{\"root\":\"Bb\",\"type\":\"minor\",\"start\":\"00:00:01.5000000\",\"end\":\"00:00:03\"}]";

        var chord = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ChordEstimatesJson.ChordEstimate>>(json).Single().ToCmjChordEstimate();

        Assert.Equal(TimeSpan.FromSeconds(1.5), chord.Position.Start);
        Assert.Equal(TimeSpan.FromSeconds(3), chord.Position.End);
        Assert.Equal(MusicXMLUtils.Structure.Step.B, chord.Harmony.GetSingleRoot().RootStep.Value);
        Assert.Equal(-1m, chord.Harmony.GetSingleRoot().RootAlter.Value);
        Assert.Equal(MusicXMLUtils.Structure.KindValue.Minor, chord.Harmony.GetSingleKindValue());
    }

    // Rule: a chord root spelt with anything but b or # after the step is refused.
    [Fact]
    public void ChordEstimateWithABadRootIsRefused()
    {
        const string json = "{\"root\":\"Bx\",\"type\":\"major\",\"start\":\"00:00:01\",\"end\":\"00:00:02\"}";

        Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => Newtonsoft.Json.JsonConvert.DeserializeObject<ChordEstimatesJson.ChordEstimate>(json));
    }

    // On the stand-in: the processor frames audio for the estimator, which finds no chord in it;
    // a frame of another size is refused.
    [Fact]
    public void ChordEstimatorTakesWholeFramesOnly()
    {
        using (var estimator = new CMJChordEstimator(new CMJChordEstimator.Parameters(SampleRate)))
        {
            var processor = new CMJChordEstimateProcessor(estimator);
            var audio = new float[estimator.Params.FrameSize * 3];
            for (int offset = 0; offset < audio.Length;)
                offset += processor.Process(new ArraySlice(audio, offset), null);

            Assert.Equal(4096, estimator.Params.FrameSize);
            Assert.Empty(estimator.GetChordEstimates());
            Assert.Throws<ArgumentException>(() => estimator.ProcessOneFrame(new float[100]));
        }
    }

    // The chroma of a frame of audio peaks at its pitch class (A4, 440 Hz).
    [Fact]
    public void ChromaOfAToneIsItsPitchClass()
    {
        var parameters = new Chroma.Parameters(SampleRate, 4096, 2048);
        var frame = Enumerable.Range(0, 4096).Select(n => (float)Math.Sin(2 * Math.PI * 440 * n / SampleRate)).ToArray();

        Chroma chroma = Chroma.Calculate(frame, parameters, new Chroma.Buffers(parameters));

        Assert.Equal((int)PitchClass.A, Enumerable.Range(0, Chroma.Count).OrderByDescending(i => chroma[i]).First());
    }

    // A chroma series averaged over a period; the period's end is a length from its start.
    [Fact]
    public void ChromaAveragedOverAPeriod()
    {
        var parameters = new Chroma.Parameters(SampleRate, 4096, 2048); // 21.5 frames a second
        var series = Enumerable.Range(0, 100).Select(i => OneHot(i < 43 ? PitchClass.C : PitchClass.G)).ToList();

        Chroma first = Chroma.AverageChromaForPeriod(series, parameters, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        Chroma straddling = Chroma.AverageChromaForPeriod(series, parameters, TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(1));

        Assert.Equal(1f, first[PitchClass.C], 5);
        Assert.Equal(0f, first[PitchClass.G], 5);
        Assert.Equal(0.5f, straddling[PitchClass.C], 5);
        Assert.Equal(0.5f, straddling[PitchClass.G], 5);
    }

    static Chroma OneHot(PitchClass pitchClass)
    {
        var data = new float[Chroma.Count];
        data[(int)pitchClass] = 1f;
        return data;
    }

    static PitchClass PitchClassOf(string step) => (PitchClass)Enum.Parse(typeof(PitchClass), step);

    // A score is aligned with audio features made from the same score, played
    // from 1 s on: each measure is found 2 s (four beats at 120 BPM) after the previous one, and the
    // audio after the score gets a filler measure (-1).
    [Fact]
    public void ScoreIsAlignedWithAudioOfTheSameScore()
    {
        const float offset = 1f, beat = 0.5f;
        const int hop = 2048;
        Score score = SongScore();
        string[] notes = VerseMeasures.Concat(ChorusMeasures).Concat(VerseMeasures).Concat(ChorusMeasures).SelectMany(m => m).Concat(new[] { "C", "C", "C", "C" }).ToArray();
        float seconds = offset + notes.Length * beat + 1f;
        var audioChroma = Enumerable.Range(0, (int)(seconds * SampleRate / hop)).Select(frame =>
        {
            int note = (int)Math.Floor((frame * hop / (float)SampleRate - offset) / beat);
            return note >= 0 && note < notes.Length ? OneHot(PitchClassOf(notes[note])) : new Chroma(new float[Chroma.Count]);
        }).ToList();
        var audio = new ScoreWithAudioAligner.AudioMetaData(PulseTrain(beat, 4, seconds, offset), SampleRate, TimeSpan.FromSeconds(seconds), audioChroma, hop);

        AlignmentMetaData alignment = ScoreWithAudioAligner.Align(new ScoreWithAudioAligner.ScoreMetaData(score), audio,
            SortOrderOfAlignedSegments.ascendingAudioTime, false, out int _, out int _);

        Assert.Equal(Enumerable.Range(0, 17).Append(-1), alignment.measureIndexes);
        for (int m = 0; m < 16; m++)
            Assert.InRange(alignment.measureStartTimesInAudioSec[m], offset + 2 * m - 0.1f, offset + 2 * m + 0.1f);
        Assert.True(alignment.alignmentConfidences.Take(16).All(c => c > 0));
    }

    // On the stand-in: the processor frames audio for the onset envelope, made at the meter
    // tracker's rate (two values a hop), with no onset in it; a frame of another size is refused.
    [Fact]
    public void OnsetEnvelopeIsMadeFrameByFrame()
    {
        using (var onsets = new Onsets(SampleRate, 36, 1024, 2))
        {
            var processor = new OnsetsProcessor(onsets);
            var audio = new float[SampleRate];
            for (int offset = 0; offset < audio.Length;)
                offset += processor.Process(new ArraySlice(audio, offset), null);
            int frames = (audio.Length - onsets.FrameSz) / onsets.FrameHop + 1;

            using (Onsets.Result result = onsets.ProcessAcrossTime())
            {
                Assert.Equal(EnvelopeRate, onsets.EnvelopeSamplingRate, 3);
                Assert.Equal(2 * frames, result.Frames);
                Assert.Equal(SampleRate, result.SampleRate);
                Assert.Equal(0f, result[0, frames]);
            }
            Assert.Throws<ArgumentException>(() => onsets.ProcessOneFrame(new float[100], 0f, 0.01f));
        }
    }

    // The analysis test scenes' behaviours run as components through frames, with their text
    // slots unwired, as a scene without its art has them.
    [Fact]
    public void AnalysisTestSceneBehavioursRun()
    {
        var scene = new GameObject("analysis test scene");
        var meter = scene.AddComponent<MeterTrackerTestingWrapper>();
        var parameters = scene.AddComponent<ParameterOptimizationWrapper>();
        var alignment = scene.AddComponent<AlignmentAndStructureOptimizationWrapper>();

        EngineLoop.Run(3);

        Assert.Same(meter, scene.GetComponent<MeterTrackerTesting>());
        Assert.Same(parameters, scene.GetComponent<ParameterOptimization>());
        Assert.Same(alignment, scene.GetComponent<AlignmentAndStructureOptimization>());
        Assert.Null(meter.infoGuiTextReference);
    }
    // Audio reduced to the peak of each frame, and the loudest frame of a time range read back.
    [Fact]
    public void RoughWaveformKeepsThePeakOfEachFrame()
    {
        var peaks = new List<float>();
        var sampler = new RoughWaveformSampler(4, peaks.Add);
        float[] audio = { 0.1f, 0.5f, -0.2f, 0.3f, 0.2f, 0.9f, 0.1f, 0f, 0.05f, 0.1f, 0.2f, 0.4f };
        for (int offset = 0; offset < audio.Length;)
            offset += sampler.Process(new ArraySlice(audio, offset), null);

        var waveform = new RoughWaveform(4, 4, peaks.ToArray()); // a frame a second

        Assert.Equal(new[] { 0.5f, 0.9f, 0.4f }, peaks);
        Assert.Equal(0.9f, waveform.GetApproximateWaveformAmplitudeAtTime(TimeSpan.Zero, TimeSpan.FromSeconds(2)));
        Assert.Equal(0.4f, waveform.GetApproximateWaveformAmplitudeAtTime(TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2.2)));
        Assert.Equal(0f, waveform.GetApproximateWaveformAmplitudeAtTime(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(6)));
    }

    // Through the processor: a second of A4 framed into chroma frames, each peaking at A.
    [Fact]
    public void ChromaProcessorFramesAudio()
    {
        var parameters = new Chroma.Parameters(SampleRate, 4096, 2048);
        var data = new ChromaData(parameters);
        var processor = new ChromaProcessor(new Chroma.Buffers(parameters), data.ChromaFrames.Add);
        var audio = Enumerable.Range(0, SampleRate).Select(n => (float)Math.Sin(2 * Math.PI * 440 * n / SampleRate)).ToArray();
        for (int offset = 0; offset < audio.Length;)
            offset += processor.Process(new ArraySlice(audio, offset), null);

        Assert.Equal((SampleRate - 4096) / 2048 + 1, data.ChromaFrames.Count);
        Assert.All(data.ChromaFrames, c => Assert.Equal((int)PitchClass.A, Enumerable.Range(0, Chroma.Count).OrderByDescending(i => c[i]).First()));
        Assert.Equal(data.ChromaFrames.Count * 2048.0 / SampleRate, data.Duration.TotalSeconds, 3);
    }

    // A spectrogram of 25 frames (10 a second, 4 bins, frame f bin b = 10 f + b) in chunks of 10,
    // stored as the stand-in reads it back.
    string SpectrumFileOf()
    {
        string path = Path.Combine(Path.GetTempPath(), "spectrum-" + Guid.NewGuid() + ".bin");
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            foreach (int header in new[] { 100, 10, 25, 10, 4 })
                writer.Write(header);
            for (int frame = 0; frame < 25; frame++)
                for (int bin = 0; bin < 4; bin++)
                    writer.Write(10f * frame + bin);
        }
        files.Add(path);
        return path;
    }

    // Stored playback spectra are streamed: the chunks for a time and the threshold after it
    // are loaded in the background, then frames are read from them; others are not there yet.
    [Fact]
    public void SpectrumPreloaderStreamsStoredFrames()
    {
        using (var preloader = new SpectrumFilePreloader(new SpectrumFile(SpectrumFileOf()), TimeSpan.FromSeconds(1)))
        {
            var frame = new float[4];
            Assert.False(preloader.ReadFrame(TimeSpan.FromSeconds(0.5), 0, frame));

            preloader.PreloadIfNecessary(TimeSpan.FromSeconds(0.5));
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!preloader.ReadFrame(TimeSpan.FromSeconds(1.5), 0, frame) && waited.Elapsed < TimeSpan.FromSeconds(5))
                System.Threading.Thread.Sleep(10);

            Assert.Equal(new[] { 150f, 151f, 152f, 153f }, frame);
            Assert.True(preloader.ReadFrame(TimeSpan.FromSeconds(0.3), 0, frame));
            Assert.Equal(30f, frame[0]);
            Assert.False(preloader.ReadFrame(TimeSpan.FromSeconds(2.2), 0, frame));
            Assert.False(preloader.ReadFrame(TimeSpan.FromSeconds(10), 0, frame));
        }
    }

    // The time just after the last of the 25 frames (2.5 s) has no frame, though its chunk is loaded.
    [Fact]
    public void SpectrumPreloaderHasNoFrameAfterTheLast()
    {
        using (var preloader = new SpectrumFilePreloader(new SpectrumFile(SpectrumFileOf()), TimeSpan.FromSeconds(0.1)))
        {
            var frame = new float[4];
            preloader.PreloadIfNecessary(TimeSpan.FromSeconds(2.0));
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (!preloader.ReadFrame(TimeSpan.FromSeconds(2.4), 0, frame) && waited.Elapsed < TimeSpan.FromSeconds(5))
                System.Threading.Thread.Sleep(10);

            Assert.Equal(240f, frame[0]);
            Assert.False(preloader.ReadFrame(TimeSpan.FromSeconds(2.5), 0, frame));
        }
    }

    // Rule: a file that isn't there can't be opened.
    [Fact]
    public void MissingSpectrumFileIsRefused()
    {
        Assert.Throws<InvalidOperationException>(() => new SpectrumFile(new NativeFileRegion.Handle("/nonexistent/spectrum.bin", 0, 0)));
    }
    // Eight 4/4 measures at the given tempo: notesPerBeat notes a beat, each a chord of chordSize
    // notes stacked in thirds from a rising scale.
    static Score PianoScore(int bpm, int notesPerBeat, int chordSize)
    {
        string[] steps = { "C", "D", "E", "F", "G", "A", "B" };
        string type = notesPerBeat == 1 ? "quarter" : notesPerBeat == 2 ? "eighth" : "16th";
        var xml = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0""><part-list><score-part id=""P1""><part-name>Piano</part-name></score-part></part-list><part id=""P1"">");
        int note = 0;
        for (int m = 0; m < 8; m++)
        {
            xml.Append($"<measure number=\"{m + 1}\">");
            if (m == 0)
                xml.Append($"<attributes><divisions>{notesPerBeat}</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>" +
                           $"<direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>{bpm}</per-minute></metronome></direction-type><sound tempo=\"{bpm}\"/></direction>");
            for (int n = 0; n < 4 * notesPerBeat; n++, note++)
                for (int c = 0; c < chordSize; c++)
                {
                    int degree = (note * 3) % 14 + 2 * c;
                    xml.Append($"<note>{(c > 0 ? "<chord/>" : "")}<pitch><step>{steps[degree % 7]}</step><octave>{4 + degree / 7}</octave></pitch><duration>1</duration><voice>1</voice><type>{type}</type></note>");
                }
            xml.Append("</measure>");
        }
        xml.Append("</part></score-partwise>");
        return PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml.ToString()));
    }

    static float PianoDifficulty(Score score) =>
        ExerciseDifficulty.GetExerciseDifficulty(ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Piano, StrummingDisplayMode.Off)));

    // Difficulty grows with faster, denser exercises.
    [Fact]
    public void DifficultyGrowsWithFasterDenserExercises()
    {
        float slow = PianoDifficulty(PianoScore(60, 1, 1));
        float fast = PianoDifficulty(PianoScore(160, 2, 3));

        Assert.True(slow > 0);
        Assert.True(fast > slow, $"fast {fast} <= slow {slow}");
    }

    // Rule: an instrument without a difficulty model is refused.
    [Fact]
    public void DifficultyOfAVoiceExerciseIsNotImplemented()
    {
        Assert.Throws<NotImplementedException>(() => ExerciseDifficulty.GetExerciseDifficulty(new List<ExerciseEvent>(), Instrument.Voice, new sbyte[0]));
    }

    // Eight 4/4 measures of TAB in standard tuning at the given tempo: notesPerBeat single notes a
    // beat, walking over the (string, fret) positions given.
    static Score TabScore(int bpm, int notesPerBeat, params (int stringNumber, int fret)[] walk)
    {
        int[] open = { 0, 64, 59, 55, 50, 45, 40 }; // by MusicXML string number, 1 = high E
        string[] names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        string type = notesPerBeat == 1 ? "quarter" : notesPerBeat == 2 ? "eighth" : "16th";
        var xml = new StringBuilder(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0""><part-list><score-part id=""P1""><part-name>Guitar</part-name></score-part></part-list><part id=""P1"">");
        int note = 0;
        for (int m = 0; m < 8; m++)
        {
            xml.Append($"<measure number=\"{m + 1}\">");
            if (m == 0)
            {
                xml.Append($"<attributes><divisions>{notesPerBeat}</divisions><key><fifths>0</fifths></key><time><beats>4</beats><beat-type>4</beat-type></time><clef><sign>TAB</sign><line>5</line></clef><staff-details><staff-lines>6</staff-lines>");
                for (int line = 1; line <= 6; line++)
                {
                    int midi = open[7 - line];
                    xml.Append($"<staff-tuning line=\"{line}\"><tuning-step>{names[midi % 12]}</tuning-step><tuning-octave>{midi / 12 - 1}</tuning-octave></staff-tuning>");
                }
                xml.Append($"</staff-details></attributes><direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>{bpm}</per-minute></metronome></direction-type><sound tempo=\"{bpm}\"/></direction>");
            }
            for (int n = 0; n < 4 * notesPerBeat; n++, note++)
            {
                var (stringNumber, fret) = walk[note % walk.Length];
                int midi = open[stringNumber] + fret;
                string step = names[midi % 12];
                xml.Append($"<note><pitch><step>{step[0]}</step>{(step.Length > 1 ? "<alter>1</alter>" : "")}<octave>{midi / 12 - 1}</octave></pitch><duration>1</duration><voice>1</voice><type>{type}</type>" +
                           $"<notations><technical><string>{stringNumber}</string><fret>{fret}</fret></technical></notations></note>");
            }
            xml.Append("</measure>");
        }
        xml.Append("</part></score-partwise>");
        return PrivarenMusicXmlParser.LoadMusicXml(Encoding.UTF8.GetBytes(xml.ToString()));
    }

    // On the guitar's feature extractor: a fast walk with wide shifts is harder than a slow
    // one in first position.
    [Fact]
    public void GuitarDifficultyGrowsWithFasterWiderPlaying()
    {
        Func<Score, float> difficulty = score => ExerciseDifficulty.GetExerciseDifficulty(
            ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.LeadGuitar, StrummingDisplayMode.Off)));

        float slow = difficulty(TabScore(60, 1, (5, 0), (5, 2), (4, 0), (4, 2)));
        float fast = difficulty(TabScore(160, 2, (6, 3), (3, 12), (5, 7), (1, 15)));

        Assert.True(slow > 0);
        Assert.True(fast > slow, $"fast {fast} <= slow {slow}");
    }
}
