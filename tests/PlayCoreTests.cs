using UnityEngine;
using Xunit;

// Gameplay core of the start chain: what the practice controls keep of a song
// session and how they lay their toggles out.
public class PlayCoreTests
{
    public PlayCoreTests() { EngineLoop.Reset(); }

    // Job: the practice controls count a session's evaluated chords and the right ones by name.
    [Fact]
    public void SessionStatsCountRightChordsByName()
    {
        var stats = new SessionMetrics.SongSessionEventStats();
        stats.AddSuccessfulChord("C");
        stats.AddSuccessfulChord("G");
        stats.AddSuccessfulChord("C");

        Assert.Equal(3, stats.SuccessfulChords);
        Assert.Equal(2, stats.SuccessfulChordsPerKind["C"]);
        Assert.Equal(1, stats.SuccessfulChordsPerKind["G"]);
    }

    // Job: three toggles 100 apart, starting at -100, sit at -100, 0 and 100.
    [Fact]
    public void ToggleRowIsLaidOutFromItsStart()
    {
        var toggles = new[] { new GameObject("a"), new GameObject("b"), new GameObject("c") };

        LayoutUtils.ArrangeTransformGrid(toggles, new Vector3(100f, 0f, 0f), new Vector3(-100f, 0f, 0f));

        Assert.Equal(-100f, toggles[0].transform.localPosition.x);
        Assert.Equal(0f, toggles[1].transform.localPosition.x);
        Assert.Equal(100f, toggles[2].transform.localPosition.x);
    }

    // Job: a part of a loaded exercise counts the events the player plays (one note here).
    [Fact]
    public void PartCountsItsPlayedEvents()
    {
        const string oneNote = TestScores.TabMeasureHead + @"      <direction><direction-type><rehearsal>Verse</rehearsal></direction-type></direction>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
    </measure>
  </part>
</score-partwise>";
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(oneNote));
        var exercise = ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Guitar, StrummingDisplayMode.Off));

        Assert.Equal(1, exercise.PartInfoById(0).NonMetaEventCount);
    }

    // Rule: a shared backing track is released, and its cleanup run, only when its last reference goes.
    [Fact]
    public void BackingTrackCleanupRunsWhenTheLastReferenceGoes()
    {
        int cleanups = 0;
        var track = ReferenceCounted.Create<BackingTrackSong>(new Mp3Song(null, () => cleanups++));
        var second = track.Reference();

        track.Dispose();
        Assert.Equal(0, cleanups);
        second.Dispose();
        Assert.Equal(1, cleanups);
    }

    // Rule: a metrics value set twice keeps the last one.
    [Fact]
    public void EventParameterSetTwiceKeepsTheLastValue()
    {
        var parameters = new EventParameters(null);
        parameters.Set("duration", 10L);
        parameters.Set("duration", 12L);

        Assert.Equal(12L, parameters.ToDictionary()["duration"]);
    }
}
