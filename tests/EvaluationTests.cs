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
}
