using System;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UnityEngine;
using Xunit;

// The gameplay screen's core that is in the build: the song the DSP side plays
// (ExerciseSong), the game-wide exercise events and the timing record of the end screens.
public class GameplayChainTests
{
    public GameplayChainTests() { EngineLoop.Reset(); }

    // One 4/4 measure at 120 bpm in a section "Verse": two quarter notes (A string open, B string
    // fret 1) on beats 1 and 3.
    const string TwoNoteScore = TestScores.TabMeasureHead + @"      <direction><direction-type><rehearsal>Verse</rehearsal></direction-type></direction>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
      <note><rest/><duration>1</duration><voice>1</voice><type>quarter</type></note>
      <note><pitch><step>C</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>2</string><fret>1</fret></technical></notations></note>
      <note><rest/><duration>1</duration><voice>1</voice><type>quarter</type></note>
    </measure>
  </part>
</score-partwise>";

    static ExerciseData TwoNoteExercise()
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(TwoNoteScore));
        return ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Guitar, StrummingDisplayMode.Off));
    }

    // Job: the song is loaded with an exercise. Whoever waits for the song and its evaluator is
    // called once the song exists; the song hands its events to the evaluator, its playback range
    // is its section (one measure of 2 s), and the evaluated time tells which event ended last and
    // which starts next.
    [Fact]
    public void SongLoadsExerciseAndTracksEvaluatedTime()
    {
        ExerciseSong readySong = null;
        WelEvaluator readyEvaluator = null;
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized((song, evaluator) => { readySong = song; readyEvaluator = evaluator; });

        var exerciseSong = new GameObject("ExerciseSong").AddComponent<ExerciseSong>();
        Assert.Same(exerciseSong, readySong);
        Assert.Same(exerciseSong.GetWelEvaluator(), readyEvaluator);

        var exercise = TwoNoteExercise();
        exerciseSong.LoadExercise(exercise);
        exerciseSong.UpdateSongPlaybackRange(true);

        Assert.Equal(2, exerciseSong.GetExerciseEventCount());
        Assert.Same(exercise[1], exerciseSong[1]);
        Assert.Same(exercise[0], exerciseSong.GetWelEvaluator().ExerciseEventAt(0));
        Assert.Same(exercise.TempoTrack, exerciseSong.TempoTrack);
        Assert.Equal(TimeSpan.FromSeconds(2), exerciseSong.PlaybackRange.End);

        exerciseSong.EvaluateUntil(TimeSpan.FromSeconds(0.75));
        Assert.Equal(0, exerciseSong.GetLastEndedEventIndex());
        Assert.Equal(1, exerciseSong.GetNextStartingEventIndex());
        Assert.False(exerciseSong.IsValidEventIndex(2));
    }

    // Rule: an easier song allows more time around each onset (200 ms at level 1, 100 ms from
    // level 11), and a timing offset is graded as the score grades it.
    [Fact]
    public void SongLevelSetsTimingWindow()
    {
        var exerciseSong = new GameObject("ExerciseSong").AddComponent<ExerciseSong>();

        exerciseSong.ApplyTimingThresholdsBasedOnSongLevel(1);
        Assert.Equal(TimeSpan.FromMilliseconds(200), exerciseSong.GetWelEvaluator().evalTimeTolerance);
        exerciseSong.ApplyTimingThresholdsBasedOnSongLevel(15);
        Assert.Equal(TimeSpan.FromMilliseconds(100), exerciseSong.GetWelEvaluator().evalTimeTolerance);

        Assert.Equal(GradeBitTimings.BitEarly, exerciseSong.GetTiming(TimeSpan.FromMilliseconds(-50), ExerciseEventType.singleNote));
    }

    // Rule: a sent exercise event reaches the listeners registered for it, with its sender and
    // message, and no longer reaches a listener once it unregistered.
    [Fact]
    public void ExerciseEventsReachRegisteredListeners()
    {
        var heard = new List<string>();
        GlobalEventSystem.Listener listener = (sender, message) => heard.Add(sender.name + ":" + message);
        var sender = new GameObject("Gameplay");

        GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, listener);
        GlobalEventSystem.SendEvent(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, sender, "loaded");
        GlobalEventSystem.SendEvent(GlobalEventSystem.GlobalEvent.ExercisePartChanged, sender, "other event");
        GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, listener);
        GlobalEventSystem.SendEvent(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, sender, "after");

        Assert.Equal(new[] { "Gameplay:loaded" }, heard);
    }

    // Rule: the end screen's timing record gives the share of correctly played events in a
    // timing grade; with nothing counted it is 0.
    [Fact]
    public void TimingRecordGivesShareOfGrade()
    {
        Assert.Equal(0.6f, new KochavaMissionResultCollection(new[] { 1, 2, 6, 1, 0 }).GetInaccuracyPercentage(GradeBitTimings.Perfect), 3);
        Assert.Equal(0f, new KochavaMissionResultCollection(new int[5]).GetInaccuracyPercentage(GradeBitTimings.Perfect));
    }

    // Job: the ball's path over the tab. Hits are kept in time order whatever order they come in,
    // a hit with no position is left out, and between two hits the ball is blended linearly.
    [Fact]
    public void BallPathBlendsBetweenHitsInTimeOrder()
    {
        var path = new Vector3Interpolator();
        path.Add(new Vector3Interpolator.Sample(TimeSpan.FromSeconds(2), new Vector3(4, 0, 0)));
        path.Assign(new[]
        {
            new Vector3Interpolator.Sample(TimeSpan.FromSeconds(0), new Vector3(0, 0, 0)),
            new Vector3Interpolator.Sample(TimeSpan.FromSeconds(1), null),
        });

        int to, from = path.GetUpperBound(TimeSpan.FromSeconds(0.5), out to);
        Assert.Equal(2, path.points.Count);
        Assert.Equal((0, 1), (from, to));
        float t = Vector3Interpolator.InverseLerp(TimeSpan.FromSeconds(0.5), path.points[from].time, path.points[to].time);
        Assert.Equal(1f, Vector3Interpolator.Lerp(path.points[from].position, path.points[to].position, t).x, 3);
    }

    // Rule: a block hit by the ball dips by the bounce factor and is back at its height once the
    // bounce (0.2 s) is over.
    [Fact]
    public void BouncedBlockReturnsToItsHeight()
    {
        var block = new GameObject("Block").AddComponent<TabBlockBouncer>();
        block.transform.localPosition = new Vector3(0, 1, 0);

        block.DoVerticalBounce(-0.2f);
        Assert.Equal(0.8f, block.transform.localPosition.y, 3);
        EngineLoop.Run(30);

        Assert.Equal(1f, block.transform.localPosition.y, 3);
    }
}
