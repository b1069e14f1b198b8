using System;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Xunit;

// The gameplay side of the game: scoring, minigames and their glue. The audio analysis finds
// nothing here, so the tests feed the evaluator MIDI presses they build themselves.
public class GameplayTests
{
    public GameplayTests() { EngineLoop.Reset(); }

    static WelEvaluator PercussionExercise()
    {
        var evaluator = new WelEvaluator(44100f);
        evaluator.LoadExercise(StaticExercise.CreateMidiOrPercussionNoteEventData(-1, Instrument.Guitar).GetEventData(null));
        return evaluator;
    }

    static ScoringHandler SceneScoringHandler()
    {
        return new GameObject("ScoringHandler").AddComponent<ScoringHandler>();
    }

    // Job: the scoring handler scores what the evaluator evaluates. A hit 50 ms late is a correct
    // note graded "a bit late": (100 + 50) times the starting multiplier 3.
    [Fact]
    public void EvaluatedHitIsScoredWithItsTimingGrade()
    {
        var scoring = SceneScoringHandler();
        Assert.Same(scoring, ScoringHandler.Instance);
        var evaluator = PercussionExercise();
        scoring.ListenToEvaluation(evaluator);

        evaluator.AddMidiNote(TimeSpan.FromSeconds(1.05), 38, 100);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.1), EvaluationMode.performingExercise);

        Assert.Equal(450, scoring.ScoreCalculator.TotalScore);
        Assert.Equal(1, scoring.ScoreCalculator.NotesHit);
        Assert.Equal(new[] { 0, 0, 0, 1, 0 }, scoring.ScoreCalculator.GetBitTimingCounts());
        Assert.Equal(2, scoring.ScoreCalculator.Points);
    }

    // A missed event scores nothing and costs a point, which here drops the multiplier to 2.
    [Fact]
    public void MissedEventLowersTheMultiplier()
    {
        var scoring = SceneScoringHandler();
        var evaluator = PercussionExercise();
        scoring.ListenToEvaluation(evaluator);

        evaluator.Evaluate(TimeSpan.FromSeconds(1.4), EvaluationMode.performingExercise);

        Assert.Equal(0, scoring.ScoreCalculator.TotalScore);
        Assert.Equal(2, scoring.ScoreCalculator.Multiplier);
        Assert.Equal(1, scoring.ScoreCalculator.EventCount);
    }

    // After StopListeningToEvaluation the evaluator's results no longer reach the score.
    [Fact]
    public void StoppedHandlerIgnoresTheEvaluator()
    {
        var scoring = SceneScoringHandler();
        var evaluator = PercussionExercise();
        scoring.ListenToEvaluation(evaluator);
        scoring.StopListeningToEvaluation();

        evaluator.AddMidiNote(TimeSpan.FromSeconds(1.0), 38, 100);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.1), EvaluationMode.performingExercise);

        Assert.Equal(0, scoring.ScoreCalculator.EventCount);
    }
    // Job: a section of the exercise is scored as the share of its events played; the result is
    // reported once, when playback has passed the section's end.
    [Fact]
    public void SectionScoreIsReportedOnceAfterTheSection()
    {
        var evaluator = PercussionExercise();
        var results = new System.Collections.Generic.List<float>();
        var section = new SectionScoreEvaluator(TimeRange.FromStartAndEnd(TimeSpan.Zero, TimeSpan.FromSeconds(5)), results.Add);
        section.StartEvaluation(evaluator);

        evaluator.AddMidiNote(TimeSpan.FromSeconds(1.0), 38, 100);
        evaluator.Evaluate(TimeSpan.FromSeconds(1.1), EvaluationMode.performingExercise);
        section.Update(TimeSpan.FromSeconds(5));
        Assert.Empty(results);

        section.Update(TimeSpan.FromSeconds(5.1));
        section.Update(TimeSpan.FromSeconds(6));
        Assert.Equal(new[] { 1f }, results);
    }
    const string ThreeNotes = TestScores.TabMeasureHead + @"      <note><pitch><step>C</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>2</string><fret>1</fret></technical></notations></note>
      <note><pitch><step>E</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>1</string><fret>0</fret></technical></notations></note>
      <note><pitch><step>D</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>2</string><fret>3</fret></technical></notations></note>
      <note><rest/><duration>1</duration><voice>1</voice><type>quarter</type></note>
    </measure>
  </part>
</score-partwise>";

    // Job: when the exercise being played changes, its centre note (the median of its notes, C4 E4 D4
    // -> D4) is published for the views to centre on; the note range is C4 to E4.
    [Fact]
    public void NewExercisePublishesItsMedianNote()
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(ThreeNotes));
        var exercise = ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Guitar, StrummingDisplayMode.Off));
        var evaluator = new WelEvaluator(44100f);
        evaluator.SetOpenStringMidiNotes(exercise.TuningNotes);
        var centres = new System.Collections.Generic.List<int?>();
        using (EvaluationEventsState.CenterNoteChanged.Subscribe(centres.Add))
        {
            var exerciseChanges = new Subject<ExerciseData>();
            var state = new EvaluationEventsState(exerciseChanges, evaluator);
            exerciseChanges.OnNext(exercise);

            Assert.Equal(new int?[] { 62 }, centres);
            int min = 0, max = 0;
            state.GetMinAndMaxNoteValues(ref min, ref max);
            Assert.Equal((60, 64), (min, max));
        }
    }
}
