using System;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UniRx;
using Xunit;

// The evaluators and the exercise events (part 002). The audio analysis of the native library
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

    // Job 4: a percussion hit from MIDI inside the timing window counts, with its timing.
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
        new VoiceEvaluator(evaluator).EvaluateNote(0, EvaluationMode.performingExercise, UserInputType.microphone, ref feedback, evaluator);
        return evaluator;
    }

    // Job 3: a note sung inside the intonation funnel for the note's length scores.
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

    // Job 6: the microphone clips when frames slammed against full scale come back 0.5 to 5 s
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

    // Job 6: a string's pitch offset is where the onsets' salience peaks gather, away from the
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

    // Jobs 2 and 10: the piano calibration waits for each key from MIDI; a single note is right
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
}
