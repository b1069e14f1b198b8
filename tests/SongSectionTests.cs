using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The gameplay side of the start chain: the section of the song that is being
// played, which the level estimate of the gameplay reads at each part change.
public class SongSectionTests
{
    public SongSectionTests() { EngineLoop.Reset(); }

    // One 4/4 measure at 120 bpm in a section "Verse" with one whole note on the A string.
    const string OneNoteScore = TestScores.TabMeasureHead + @"      <direction><direction-type><rehearsal>Verse</rehearsal></direction-type></direction>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>4</duration><voice>1</voice><type>whole</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
    </measure>
  </part>
</score-partwise>";

    // Job: while the evaluated time is inside the song's one section that section is current;
    // past the end of the last section the section count is returned.
    [Fact]
    public void CurrentSectionFollowsTheEvaluatedTime()
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(OneNoteScore));
        var exercise = ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Guitar, StrummingDisplayMode.Off));
        var exerciseSong = new GameObject("ExerciseSong").AddComponent<ExerciseSong>();
        exerciseSong.LoadExercise(exercise);

        exerciseSong.EvaluateUntil(TimeSpan.FromSeconds(1));
        Assert.Equal(0, exerciseSong.GetCurrentSection());

        exerciseSong.EvaluateUntil(TimeSpan.FromSeconds(2.5));
        Assert.Equal(1, exerciseSong.GetCurrentSection());
    }

    // Rule: without a loaded exercise there is no current section.
    [Fact]
    public void NoCurrentSectionWithoutAnExercise()
    {
        var exerciseSong = new GameObject("ExerciseSong").AddComponent<ExerciseSong>();
        Assert.Null(exerciseSong.GetCurrentSection());
    }

    // Job: a gameplay scene is loaded additively when its Show is subscribed (the load completes
    // within the next frames) and loaded once only while it is shown.
    [Fact]
    public void SceneLoadsWhenShownAndOnceOnly()
    {
        int loads = 0;
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
        {
            if (scene.name == "Gameplay3DElements" && mode == LoadSceneMode.Additive) loads++;
        };
        SceneManager.sceneLoaded += onLoaded;
        try
        {
            var scene = new AsyncScene("Gameplay3DElements", LoadSceneMode.Additive);
            bool shown = false;
            scene.Show(null).Subscribe(_ => shown = true);
            EngineLoop.Run(3);
            Assert.True(shown);
            Assert.Equal(1, loads);

            scene.Show(null).Subscribe();
            EngineLoop.Run(3);
            Assert.Equal(1, loads);

            bool hidden = false;
            scene.Hide().Subscribe(_ => hidden = true);
            EngineLoop.Run(3);
            Assert.True(hidden);
        }
        finally
        {
            SceneManager.sceneLoaded -= onLoaded;
        }
    }
}
