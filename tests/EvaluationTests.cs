using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using UniRx;
using Xunit;

// The evaluators and the exercise events. The audio analysis of the native library
// finds nothing here, so the tests build the analysis frames and MIDI presses themselves and check
// the evaluators' own decisions on them.
public class EvaluationTests
{
    static readonly sbyte[] NoFrets = { -1, -1, -1, -1, -1, -1 };

    static ExerciseEvent Event(int midiNoteOrPercussion, Instrument instrument)
    {
        return StaticExercise.CreateMidiOrPercussionNoteEventData(midiNoteOrPercussion, instrument).GetEventData(null);
    }

    static List<EventSuccessAndTiming> Listen(WelEvaluator evaluator)
    {
        var results = new List<EventSuccessAndTiming>();
        evaluator.EventEvaluated.Subscribe(results.Add);
        return results;
    }

    // A percussion hit from MIDI inside the timing window counts, with its timing.
    [Fact]
    public void PercussionHitInWindowCountsWithItsTiming()
    {
        var evaluator = new WelEvaluator(44100f);
        var results = Listen(evaluator);
        int index = evaluator.LoadExercise(Event(-1, Instrument.Guitar));
        Assert.Equal(ExerciseEventType.percussive, evaluator.evaluatorEvents[index].Type);

        evaluator.AddMidiNote(TimeSpan.FromSeconds(1.05), 38, 100);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.1), EvaluationMode.performingExercise);

        var result = Assert.Single(results);
        Assert.True(result.Success);
        Assert.Equal(TimeSpan.FromMilliseconds(50), result.TimingOffset);
    }

    // A hit later than the tolerance is not taken: once the window has passed the event fails
    // (reject reason: no punch), and the late hit is left for the next event.
    [Fact]
    public void PercussionHitAfterTheWindowIsLateAndFails()
    {
        var evaluator = new WelEvaluator(44100f);
        var results = Listen(evaluator);
        evaluator.LoadExercise(Event(-1, Instrument.Guitar));

        evaluator.AddMidiNote(TimeSpan.FromSeconds(1.3), 38, 100);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.1), EvaluationMode.performingExercise);
        Assert.Empty(results);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.4), EvaluationMode.performingExercise);

        var result = Assert.Single(results);
        Assert.False(result.Success);
        Assert.Null(result.TimingOffset);
        Assert.Equal(ExEventRejectReason.punch, evaluator.evaluatorEvents[0].exEventRejectReason);
    }

    // Two close events share the tolerance: each may only reach half-way to the other.
    [Fact]
    public void ToleranceIsNarrowedToHalfTheGapToTheNeighbour()
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.LoadExercise(Event(-1, Instrument.Guitar));
        var second = StaticExercise.CreateMidiOrPercussionNoteEventData(-1, Instrument.Guitar);
        second.time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(1.1), TimeSpan.FromSeconds(1));
        evaluator.LoadExercise(second.GetEventData(null));

        Assert.Equal(TimeSpan.FromMilliseconds(50), EvaluationSettings.LateTolerance(evaluator.evalTimeTolerance, evaluator.evaluatorEvents, 0));
        Assert.Equal(TimeSpan.FromMilliseconds(50), EvaluationSettings.EarlyTolerance(evaluator.evalTimeTolerance, evaluator.evaluatorEvents, 1));
        Assert.Equal(evaluator.evalTimeTolerance, EvaluationSettings.EarlyTolerance(evaluator.evalTimeTolerance, evaluator.evaluatorEvents, 0));
    }

    // Singing: frames carrying a pitch curve at the sung note, every 10 ms over the note's second.
    static WelEvaluator SingAlong(int targetMidi, int sungMidi)
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.SetOpenStringMidiNotes(Instrument.Voice.GetStandardOpenStringNotes());
        evaluator.LoadExercise(SingleNoteEvent.Create(targetMidi, TimeSpan.Zero, 1f, 0.5f).ToExerciseEvent(null));
        int bin = (sungMidi - WelEvaluator.LowestNote) * WelEvaluator.BinsPerNote;
        var frame = new SalienceFrame(WelEvaluator.NoteCount, WelEvaluator.NoteCount * WelEvaluator.BinsPerNote, WelEvaluator.CriticalBandCount);
        for (int i = 0; i <= 140; i++)
        {
            frame.Reset();
            frame.timeStamp = TimeSpan.FromSeconds(0.9 + 0.01 * i);
            frame.sals[bin] = 1f;
            frame.rawSals[bin] = 1f;
            frame.maxSal = 1f;
            frame.pitchCurveSalienceIndex = bin;
            evaluator.AddEvaluationFrame(frame, EvaluationMode.performingExercise);
        }
        int feedback = -1;
        new VoiceEvaluator(evaluator).EvaluateNote(0, EvaluationMode.performingExercise, UserInputType.Audio, ref feedback, evaluator);
        return evaluator;
    }

    // A note sung inside the intonation funnel for the note's length scores.
    [Fact]
    public void SungNoteInsideTheFunnelScores()
    {
        var sung = SingAlong(60, 60).evaluatorEvents[0];
        Assert.Equal(100f, sung.singingScore);
        Assert.Equal(ExEventRejectReason.none, sung.exEventRejectReason);
    }

    // Four semitones off is outside the funnel: no score, rejected for its tonality.
    [Fact]
    public void SungNoteOutsideTheFunnelFailsOnTonality()
    {
        var sung = SingAlong(60, 64).evaluatorEvents[0];
        Assert.Equal(0f, sung.singingScore);
        Assert.Equal(ExEventRejectReason.tonality, sung.exEventRejectReason);
    }

    // The microphone clips when frames slammed against full scale come back 0.5 to 5 s
    // apart; a single clipped frame after a long quiet is not yet clipping.
    [Fact]
    public void ClippingIsTheRepeatedPatternOfClippedFrames()
    {
        var checker = new InputAnomalyChecker(1000f);
        var clipped = new float[500];
        for (int i = 0; i < 100; i++)
            clipped[i] = 1f;
        var quiet = new float[500];

        checker.CheckSignalForAnomalies(new ArraySlice(clipped));
        Assert.False(checker.MicInputIsClipping);
        checker.CheckSignalForAnomalies(new ArraySlice(quiet));
        checker.CheckSignalForAnomalies(new ArraySlice(quiet));
        checker.CheckSignalForAnomalies(new ArraySlice(clipped));
        Assert.True(checker.MicInputIsClipping);
        checker.CheckSignalForAnomalies(new ArraySlice(quiet));
        Assert.False(checker.MicInputIsClipping);
    }

    // A string's pitch offset is where the onsets' salience peaks gather, away from the
    // expected centre; fewer than three onsets are no evidence.
    [Fact]
    public void OffsetLocatorFindsWhereTheOnsetsPeak()
    {
        var locator = new OffsetLocator(9, 6);
        var noOffsets = new sbyte[6];
        for (int onset = 0; onset < 3; onset++)
        {
            Assert.Equal(0f, locator.GetOffset(2, false, noOffsets));
            locator.ClearInputBuffer();
            locator.fineTuningInputBuffer[2 + 7] = 1f;
            locator.AccumulateInputBuffer(2, 1f, true, 1f);
        }
        Assert.Equal(3f / 9f, locator.GetOffset(2, false, noOffsets), 4);
        Assert.Equal(0f, locator.GetOffset(3, false, noOffsets));
    }

    class CalibrationClient : PianoFingerCalibrationRunner.IClient
    {
        public readonly List<string> Calls = new List<string>();
        public void HighlightWrongKey(int midiNote) => Calls.Add("wrong " + midiNote);
        public void RemoveWrongKeyHighlighting(int midiNote) => Calls.Add("unmark " + midiNote);
        public void NotePlayedCorrectly(int midiNote) => Calls.Add("right " + midiNote);
        public void CalibrationFinished() => Calls.Add("finished");
    }

    // The piano calibration waits for each key from MIDI; a single note is right
    // when its key comes, a wrong key is shown with its distance, and the run ends when every key
    // was played.
    [Fact]
    public void PianoCalibrationTakesEachKeyAndShowsAWrongOne()
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.SetEvaluatedInstrument(Instrument.Piano);
        var client = new CalibrationClient();
        using (new PianoFingerCalibrationRunner(evaluator, new[] { 60, 64 }, client))
        {
            foreach (var (seconds, key) in new[] { (2.0, 60), (3.0, 62), (4.0, 64) })
            {
                evaluator.AddMidiNote(TimeSpan.FromSeconds(seconds), (byte)key, 90);
                evaluator.Evaluate(TimeSpan.FromSeconds(seconds), EvaluationMode.waitForNote);
            }
        }
        Assert.Equal(new[] { "right 60", "wrong 62", "unmark 62", "right 64", "finished" }, client.Calls);
    }

    // A three-string shape (a note and two notes two frets higher on the next strings) is
    // fingered index, middle, little finger; a fingering already set is left alone.
    [Fact]
    public void ChordShapeGetsItsFingers()
    {
        PhoneGuitarTab.Tablature.GuitarPro.Note Note(int stringIndex, int fret) =>
            new PhoneGuitarTab.Tablature.GuitarPro.Note { StringIndex = stringIndex, FretNumber = fret, FingeringLeftHand = PhoneGuitarTab.Tablature.GuitarPro.Fingering.Unknown };
        var beat = new PhoneGuitarTab.Tablature.GuitarPro.Beat
        {
            Strings = new[] { false, false, true, true, true, false, false },
            Notes = new[] { Note(2, 7), Note(3, 7), Note(4, 5) },
        };
        TabFingers.CreateChordFingerings(beat);
        Assert.Equal(new[] { PhoneGuitarTab.Tablature.GuitarPro.Fingering.LittleFinger, PhoneGuitarTab.Tablature.GuitarPro.Fingering.MiddleFinger, PhoneGuitarTab.Tablature.GuitarPro.Fingering.Index },
            beat.Notes.Select(n => n.FingeringLeftHand));

        beat.Notes[0].FingeringLeftHand = PhoneGuitarTab.Tablature.GuitarPro.Fingering.RingFinger;
        TabFingers.CreateChordFingerings(beat);
        Assert.Equal(PhoneGuitarTab.Tablature.GuitarPro.Fingering.RingFinger, beat.Notes[0].FingeringLeftHand);
    }

    static StaticExercise Chord(string name, params sbyte[] frets)
    {
        var exercise = new StaticExercise { Name = name, frets = frets };
        exercise.actions.Fill(ActionType.S);
        return exercise;
    }

    // The preprocessing pipeline passes each event through its steps in order: an unnamed
    // chord with the same frets as the named one before it takes its name, and an event with no
    // fretted string (not a meta event) is dropped.
    [Fact]
    public void PreprocessingNamesRepeatedChordsAndDropsEmptyEvents()
    {
        var pipeline = new EventPreprocessing.PreprocessorPipeline(new EventPreprocessing.NoteEventPreprocessor[]
        {
            new EventPreprocessing.BundleConsecutiveEventsWithSameFretsPreprocess(),
            new EventPreprocessing.DropEmptyEventsPreprocessor(),
        });
        var input = new[]
        {
            Chord("Am", -1, 1, 2, 2, 0, -1),
            Chord("", -1, -1, -1, -1, -1, -1),
            Chord("", -1, 1, 2, 2, 0, -1),
        };
        var output = input.SelectMany(pipeline.Process).Concat(pipeline.Flush()).ToList();
        Assert.Equal(new[] { "Am", "Am" }, output.Select(e => e.Name));
    }

    // A TAB score (120 bpm, section "Intro") turned into exercise events by the loader: the A minor
    // chord symbol names the chord, a chord and a note follow each other in time, the rest gives no event,
    // and the chord's fretted strings are fingered.
    const string ScoreForExercise = TestScores.TabMeasureHead + @"      <direction><direction-type><rehearsal>Intro</rehearsal></direction-type></direction>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>
      <harmony><root><root-step>A</root-step></root><kind>minor</kind></harmony>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
      <note><chord/><pitch><step>E</step><octave>3</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>4</string><fret>2</fret></technical></notations></note>
      <note><chord/><pitch><step>A</step><octave>3</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>3</string><fret>2</fret></technical></notations></note>
      <note><pitch><step>C</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>2</string><fret>1</fret></technical></notations></note>
      <note><rest/><duration>2</duration><voice>1</voice><type>half</type></note>
    </measure>
  </part>
</score-partwise>";

    [Fact]
    public void ScoreIsTurnedIntoExerciseEvents()
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(ScoreForExercise));

        ExerciseData exercise = ExerciseLoader.ScoreToExerciseEvents(
            new ExerciseLoader.Args(score, null, 0, Instrument.Guitar, StrummingDisplayMode.Off));

        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, exercise.TuningNotes);
        Assert.Equal(2, exercise.ReadOnlyEvents.Count);
        ExerciseEvent chord = exercise[0], note = exercise[1];
        Assert.Equal(ExerciseEventType.chord, chord.Type);
        Assert.Equal("Am", chord.Name);
        Assert.Equal(new sbyte[] { -1, -1, 2, 2, 0, -1 }, chord.Frets.ToArray());
        Assert.All(new[] { 2, 3 }, s => Assert.InRange(chord.Fingers[s], 1, 4));
        Assert.Equal(TimeSpan.Zero, chord.Onset);
        Assert.Equal(ExerciseEventType.singleNote, note.Type);
        Assert.Equal(new sbyte[] { -1, 1, -1, -1, -1, -1 }, note.Frets.ToArray());
        Assert.Equal(TimeSpan.FromSeconds(0.5), note.Onset);
        Assert.Same(note, chord.NextEvent);
        Assert.Equal("Intro", exercise.PartsInfo.Single().TimeSection.SectionId);
        Assert.Equal(2, exercise.PartsInfo.Single().EventCount);
    }

    // A Guitar Pro track (120 bpm, standard tuning) loaded into the evaluator: a two-string chord
    // and a note, the rest between them gives no event, and the chord that repeats the named chord's frets
    // takes its name; each event is timed by the grid.
    static PhoneGuitarTab.Tablature.GuitarPro.Beat GpBeat(PhoneGuitarTab.Tablature.GuitarPro.Duration duration, string chordName, params (int stringIndex, int fret)[] notes)
    {
        var beat = new PhoneGuitarTab.Tablature.GuitarPro.Beat { Duration = duration, RestBit = notes.Length == 0 };
        beat.Notes = notes.Select(n => new PhoneGuitarTab.Tablature.GuitarPro.Note { StringIndex = n.stringIndex, FretNumber = n.fret }).ToArray();
        foreach (var n in notes) beat.Strings[n.stringIndex] = true;
        if (chordName != null) beat.ChordDiagram = new PhoneGuitarTab.Tablature.GuitarPro.ChordDiagram { Name = chordName };
        return beat;
    }

    [Fact]
    public void GuitarProTrackIsLoadedAsExerciseEvents()
    {
        var quarter = PhoneGuitarTab.Tablature.GuitarPro.Duration.Quarter;
        var file = new PhoneGuitarTab.Tablature.GuitarPro.GpFile();
        file.Header.AdditionalInfo.Tempo = 120;
        file.Header.AdditionalInfo.MidiChannels[0] = new PhoneGuitarTab.Tablature.GuitarPro.MidiChannel { Instrument = 25, Volume = 13 };
        file.Body.Tracks = new[] { new PhoneGuitarTab.Tablature.GuitarPro.Track { Name = "Guitar", StringNumber = 6, StringTuning = new[] { 64, 59, 55, 50, 45, 40, 0 } } };
        file.Body.Measures = new[] { new PhoneGuitarTab.Tablature.GuitarPro.Measure() };
        file.Body.MeasureTrackPairs = new[] { new PhoneGuitarTab.Tablature.GuitarPro.MeasureTrackPair { Beats = new List<PhoneGuitarTab.Tablature.GuitarPro.Beat>
        {
            GpBeat(quarter, "E5", (4, 2), (5, 0)),
            GpBeat(quarter, null),
            GpBeat(quarter, null, (4, 2), (5, 0)),
            GpBeat(quarter, null, (4, 3)),
        } } };
        var evaluator = new WelEvaluator(44100f);

        var beats = GuitarProExerciseLoader.LoadGuitarProTrackToEvaluator(evaluator, file, file.CreateTimeGrid(null), 0, 0, 0, StrummingDisplayMode.Off);

        Assert.Equal(3, beats.Count);
        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, evaluator.GetOpenStringMidiNotes());
        var events = evaluator.evaluatorEvents.Select(e => e.Event).ToList();
        Assert.Equal(new[] { ExerciseEventType.chord, ExerciseEventType.chord, ExerciseEventType.singleNote }, events.Select(e => e.Type));
        Assert.Equal(new[] { "E5", "E5", null }, events.Select(e => e.Name));
        Assert.Equal(new[] { 0.0, 1.0, 1.5 }, events.Select(e => e.Onset.TotalSeconds));
        Assert.Equal(new sbyte[] { -1, -1, -1, -1, 3, -1 }, events[2].Frets.ToArray());
    }

    // A chord chart (A minor on beats 1-2, E on beats 3-4 of the score's measure) becomes one chord
    // event a beat, half a beat long and chained in order, and one region a chord named by its shape.
    [Fact]
    public void ChordChartIsTurnedIntoExerciseEvents()
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(ScoreForExercise));
        var chart = new List<ChordChart.SongPartData>
        {
            new ChordChart.SongPartData("Intro", new List<ChordChart.MeasureData>
            {
                new ChordChart.MeasureData(0, new List<ChordChart.ChordData>
                {
                    new ChordChart.ChordData("Am", 0, new sbyte[] { 0, 1, 2, 2, 0, -1 }),
                    new ChordChart.ChordData("E", 2, new sbyte[] { 0, 0, 1, 2, 2, 0 }),
                }, 4, 4),
            }),
        };

        ExerciseData exercise = ChordChartToExercise.Convert(chart, score, 0, score.CreateTimeGrid(null), null, Instrument.Guitar, 0);

        Assert.Equal(new[] { 0.0, 0.5, 1.0, 1.5 }, exercise.ReadOnlyEvents.Select(e => e.Onset.TotalSeconds));
        Assert.All(exercise.ReadOnlyEvents, e => Assert.Equal(TimeSpan.FromSeconds(0.25), e.Time.Duration));
        Assert.Equal(new sbyte[] { 0, 0, 1, 2, 2, 0 }, exercise[2].Frets.ToArray());
        Assert.Same(exercise[3], exercise[2].NextEvent);
        Assert.Equal(new[] { 0.0, 1.0 }, exercise.ScoreRegions.Select(r => r.Time.Start.TotalSeconds));
        Assert.Equal(new[] { "Am", "E" }, exercise.ReadOnlyEvents.Where((e, i) => i % 2 == 0).Select(e => e.Name));
    }

    // A bend of two semitones on the G string (fret 7, MIDI 62), played as frames whose
    // salience peak starts at the note and moves up by `reachedSemitones` (7 bins a semitone).
    static (List<EventSuccessAndTiming> results, EvaluatorEvent bend) PlayBend(float reachedSemitones)
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.SetOpenStringMidiNotes(new sbyte[] { 64, 59, 55, 50, 45, 40 });
        var results = Listen(evaluator);
        var exercise = new StaticExercise { time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)) };
        exercise.frets[2] = 7;
        exercise.actions.Fill(ActionType.S);
        exercise.expressions = new ExerciseEvent.Expression[6];
        exercise.expressions[2] = new ExerciseEvent.Expression(ExpressionType.bend, 2f);
        evaluator.LoadExercise(exercise.GetEventData(null));
        int noteBin = (62 - WelEvaluator.LowestNote) * WelEvaluator.BinsPerNote;
        var frame = new SalienceFrame(WelEvaluator.NoteCount, WelEvaluator.NoteCount * WelEvaluator.BinsPerNote, WelEvaluator.CriticalBandCount);
        for (int i = 0; i <= 120 && results.Count == 0; i++)
        {
            double t = 0.9 + 0.01 * i;
            frame.Reset();
            frame.timeStamp = TimeSpan.FromSeconds(t);
            frame.rmsMicTotal = frame.rmsMicMinusCrosstalk = frame.micStdCubeRoot = 1f;
            if (t >= 0.995 && t < 1.705)
            {
                double rise = Math.Min(1.0, Math.Max(0.0, (t - 1.1) / 0.2));
                int bin = noteBin + (int)Math.Round(rise * reachedSemitones * WelEvaluator.BinsPerNote);
                frame.sals[bin] = 1f;
                frame.sals[bin - 1] = frame.sals[bin + 1] = 0.5f;
                frame.maxSal = 1f;
                frame.meanSal = 0.01f;
                if (t < 1.005)
                {
                    frame.diffSals[bin] = 1f;
                    frame.maxDiffSal = 1f;
                    frame.onsetStrength = 10f;
                }
            }
            evaluator.AddEvaluationFrame(frame, EvaluationMode.waitForNote);
            evaluator.Evaluate(TimeSpan.FromSeconds(t), EvaluationMode.waitForNote);
        }
        return (results, evaluator.evaluatorEvents[0]);
    }

    [Fact]
    public void BendReachingItsTargetPasses()
    {
        var (results, bend) = PlayBend(2f);
        var result = Assert.Single(results);
        Assert.Equal(ExpressionRejectReason.none, bend.expressions[2].GetEvaluationResult().Value.rejectReason);
        Assert.True(result.Success);
    }

    // Stopping a semitone short never reaches the bend's goal.
    [Fact]
    public void BendStoppingShortFailsWithItsReason()
    {
        var (results, bend) = PlayBend(1f);
        var result = Assert.Single(results);
        Assert.False(result.Success);
        Assert.Equal(ExpressionRejectReason.expressionEndNotReached, bend.expressions[2].GetEvaluationResult().Value.rejectReason);
    }

    class VoiceClient : VoiceExerciseRunner.IClient
    {
        public readonly List<EventSuccessAndTiming> Evaluated = new List<EventSuccessAndTiming>();
        public void HandleVoiceEvaluationUpdate(VoiceEvaluationState state) { }
        public void HandleEventEvaluated(EventSuccessAndTiming result) => Evaluated.Add(result);
    }

    // The voice runner sets up one note to sing and hands its evaluation to the client;
    // while paused nothing is evaluated. (The pitch tracker of the native stand-in hears no pitch,
    // so the note, C4, is not met: the lowest bin is far outside the funnel.)
    [Fact]
    public void VoiceRunnerHandsTheSungNoteToItsClient()
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.SetEvaluatedInstrument(Instrument.Voice);
        var client = new VoiceClient();
        using (var runner = new VoiceExerciseRunner(evaluator, client))
        {
            runner.SetupMidiNodeToDetect(60, 0.5f);
            runner.PauseEvaluating();
            var frame = new SalienceFrame(WelEvaluator.NoteCount, WelEvaluator.NoteCount * WelEvaluator.BinsPerNote, WelEvaluator.CriticalBandCount);
            for (int i = 0; i <= 160; i++)
            {
                frame.timeStamp = TimeSpan.FromSeconds(0.01 * i);
                evaluator.AddEvaluationFrame(frame, EvaluationMode.performingExercise);
                evaluator.Evaluate(frame.timeStamp, EvaluationMode.performingExercise);
            }
            Assert.Empty(client.Evaluated);

            runner.ResumeEvaluating();
            evaluator.Evaluate(TimeSpan.FromSeconds(1.6), EvaluationMode.performingExercise);
        }
        var result = Assert.Single(client.Evaluated);
        Assert.False(result.Success);
        Assert.Equal(60, result.Event.Frets[0] + Instrument.Voice.GetStandardOpenStringNotes()[0]);
    }

    // In a strumming region the strums are judged together: a wrong strum followed by the
    // right one is carried by it, since the region takes the best chroma of its strums so far.
    [Fact]
    public void StrummingRegionIsCarriedByTheMatchingStrum()
    {
        float[] target = { 1, 0, 1, 0, 0, 0 }, wrong = { 0, 1, 0, 0, 0, 0 };
        var evaluator = new WelEvaluator(44100f);
        var results = StrumRegion(evaluator, target, wrong, target);
        Assert.Equal(2, results.Count);
        Assert.All(results, result => Assert.True(result.Success));
        Assert.Equal(ExEventEvaluationStatus.notEvaluated, evaluator.evaluatorEvents[2].status);

        // Every strum wrong: once the region's last strum is in, each of them has failed.
        results = StrumRegion(new WelEvaluator(44100f), target, wrong, wrong, wrong);
        Assert.Equal(3, results.Count);
        Assert.All(results, result => Assert.False(result.Success));
    }

    // Three Am strums in one strumming region; the first played.Length of them arrive with those chromas.
    static List<EventSuccessAndTiming> StrumRegion(WelEvaluator evaluator, float[] target, params float[][] played)
    {
        var results = Listen(evaluator);
        foreach (double seconds in new[] { 1.0, 1.5, 2.0 })
        {
            var strum = Chord("Am", -1, 1, 2, 2, 0, -1);
            strum.time = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(0.5));
            evaluator.LoadExercise(strum.GetEventData(null));
        }
        var region = (ScoreStrummingRegionEvaluationData)ScoreRegionEvaluationData.Create(
            MusicScore.ScoreRegion.ForChordChartData("Am", TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2))),
            evaluator.evaluatorEvents);
        var helper = new ChordChartEvaluator.StrummingAreaHelper(evaluator, EvaluationMode.performingExercise);
        for (int i = 0; i < played.Length; i++)
        {
            var strum = evaluator.evaluatorEvents[i];
            Array.Copy(target, strum.TargetChroma, 6);
            Array.Copy(played[i], strum.Chroma, 6);
            strum.status = ExEventEvaluationStatus.timingEvaluated;
            region.AddResultAndCheckSuccess(strum, helper);
            if (i == 0)
                Assert.Empty(results);
        }
        return results;
    }

    class MiniGameClient : MiniGameEvaluator.IClient
    {
        public int Successes;
        public readonly List<float> TotalsShown = new List<float>();
        public bool ShouldEvaluate() => true;
        public void OnSuccess() => Successes++;
        public void UpdateStringLevels(EvaluatedStringLevels levels, bool correctTotal) => TotalsShown.Add(levels.TotalLevel);
    }

    // A mini game's chord succeeds when every string of it sounds (as strongly as the
    // frame's strongest note); with a string missing its levels are shown instead.
    [Fact]
    public void MiniGameChordSucceedsWhenEveryStringSounds()
    {
        var evaluator = new WelEvaluator(44100f);
        var client = new MiniGameClient();
        sbyte[] em = { 0, 0, 0, 2, 2, 0 };
        using (var game = new MiniGameEvaluator(evaluator, Instrument.Guitar, 0.5f, Observable.Return(UserInputType.TapOnce), client))
        {
            game.LoadFretData(em, "Em");
            var frame = new SalienceFrame(WelEvaluator.NoteCount, WelEvaluator.NoteCount * WelEvaluator.BinsPerNote, WelEvaluator.CriticalBandCount);
            int[] chordNotes = { 64, 59, 55, 52, 47, 40 };
            foreach (int note in chordNotes.Skip(1))
                frame.noteSals[note - WelEvaluator.LowestNote] = 1f;
            evaluator.AddEvaluationFrame(frame, EvaluationMode.performingExercise);
            Assert.Equal(0, client.Successes);
            Assert.Equal(new[] { 0f }, client.TotalsShown);

            frame.noteSals[64 - WelEvaluator.LowestNote] = 1f;
            evaluator.AddEvaluationFrame(frame, EvaluationMode.performingExercise);
            Assert.Equal(1, client.Successes);
        }
    }
}
