using System;
using System.Collections.Generic;
using System.Linq;
using Drasaren.WelEvaluator;
using UniRx;
using Xunit;

// Playing a song on the guitar as a user does: the Player's start chain and input, the game's server stand-in
// in-process (the seeded songs, their scores and audio), and the input device playing the WAV made for the job
// (Player/steps/play-guitar-open-a.wav: the A string plucked twice, in time with the seeded songs' two notes).
[Collection("Engine")]
public class PlayJobTests : JobRun
{
    // Job: an onboarded guitarist whose best on "Open A" was 200 logs in, opens the song from the Songs tab and plays
    // it; the input plays both its notes right. The end screen counts the score the evaluation gave (two right notes,
    // four stars, a new highscore over the 200 it shows), the server keeps it, and the rate button opens the song's
    // rating page.
    [Fact]
    public void AGuitaristPlaysASongFromTheSongsTabAndTheEndScreenCountsTheNotesHeard()
    {
        GameServer.User gil = Onboarded("gil");
        server.Store.Scores.Add(new GameServer.Score { UserId = gil.Id, SongId = "guitar-open-a", Points = 200, Stars = 1, Finished = true, Instrument = "guitar", Time = DateTime.UtcNow.AddDays(-1) });
        Start("play-guitar-open-a.wav");
        Do(LogIn("gil", frames: 0));
        FramesUntil(() => MenuPage<MenuBar>.Instance != null && MenuPage<MenuBar>.Instance.gameObject.activeInHierarchy);
        CloseNews();
        Do("press TopMenuButton[Songs].OnClicked\nframes 60");
        // The Songs tab's first visit (on this device) offers its tour: no thanks.
        if (MenuPage<SongsGuideMenuPage>.IsTopmost()) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 30");
        Do("press CollectionGridItem[Start here].button");
        FramesUntil(() => MenuPage<CollectionMenuPage>.IsTopmost());
        Do("frames 30\npress ContentListRow[Open A].OnPlaySelected");
        FramesUntil(() => MenuPage<SongOverviewMenuPage>.IsTopmost());
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());

        SongPlayInformation played = Assert.Single(ScoringHandler.Instance.CurrentSongRecords);
        Assert.Equal(2, played.TotalCorrectlyPlayedEvents);
        Assert.Equal(4, played.StarCount);
        int score = ScoringHandler.Instance.GetLatestTotalScore();
        // 100 a right note and up to 100 for its timing, times the multiplier 3.
        Assert.InRange(score, 600, 1200);
        SongEndMenuPage end = MenuPage<SongEndMenuPage>.Instance;
        Assert.Equal("OPEN A", end.Title.text);
        Assert.Equal("200", end.HighscoreLabel.text);
        Assert.True(end.NewScoreIcon.gameObject.activeSelf);
        FramesUntil(() => end.ScoreCounter.ScoreLabel.text == score.ToString());
        FramesUntil(() => server.Store.Scores.Count(s => s.UserId == gil.Id) == 2);
        GameServer.Score sent = server.Store.Scores.Last(s => s.UserId == gil.Id);
        Assert.Equal(("guitar-open-a", score, 4), (sent.SongId, sent.Points, sent.Stars));

        Do("press SongEndMenuPage.OnRatingDisplayClicked\nframes 10\nscreen");
        Assert.True(MenuPage<RatingMenuPage>.IsTopmost());
        Assert.Contains("    shows: \"Rate this song\"", output);
        // The app closed, every object torn down as the engine does: nothing throws.
        UnityEngine.EngineLoop.Reset();
        NoException();
    }

    const int Rate = 48000;

    // An evaluator of the microphone's input (at Rate) with the score's notes for the instrument loaded.
    static WelEvaluator Evaluator(string musicXml, Instrument instrument)
    {
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(musicXml));
        var exercise = ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, instrument, StrummingDisplayMode.Off));
        var evaluator = new WelEvaluator(Rate);
        evaluator.SetEvaluatedInstrument(instrument);
        evaluator.InputType = UserInputType.Audio;
        foreach (var exerciseEvent in exercise.ReadOnlyEvents) evaluator.LoadExercise(exerciseEvent);
        evaluator.ebXfeOf();
        return evaluator;
    }

    // The samples as the microphone's frames, analysed and evaluated in turn; the song starts lead seconds into them.
    static void Hear(WelEvaluator evaluator, float[] samples, double lead)
    {
        var analyser = new MicFrameAnalyser(evaluator);
        analyser.Analyse(new ArraySlice(samples), (frame, last) =>
        {
            frame.timeStamp = TimeSpan.FromSeconds((last + 1.0) / Rate - lead) - analyser.Delay;
            evaluator.AddEvaluationFrame(frame, EvaluationMode.performingExercise);
            evaluator.Evaluate(frame.timeStamp, EvaluationMode.performingExercise);
        });
    }

    // A score of one 4/4 measure at 120 bpm: the open A string on beats 1 and 2, the open low E on beats 3 and 4.
    const string OpenStrings = TestScores.TabMeasureHead + @"      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
      <note><pitch><step>A</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>5</string><fret>0</fret></technical></notations></note>
      <note><pitch><step>E</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>6</string><fret>0</fret></technical></notations></note>
      <note><pitch><step>E</step><octave>2</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
        <notations><technical><string>6</string><fret>0</fret></technical></notations></note>
    </measure>
  </part>
</score-partwise>";

    // Rule: what the microphone hears decides each note. The player plucks the A string on all four beats, in time:
    // the two A notes are played, the two low E notes are not (the E is not heard where it is due); the score
    // counts the right notes only (each 100 and its timing, times the multiplier 3), and two right notes of four make
    // one star.
    [Fact]
    public void TheNotesHeardDecideWhichNotesAreRightAndTheScore()
    {
        WelEvaluator evaluator = Evaluator(OpenStrings, Instrument.Guitar);
        var results = new List<EventSuccessAndTiming>();
        var calculator = new ScoreCalculator();
        evaluator.EventEvaluated.Subscribe(result =>
        {
            results.Add(result);
            calculator.AddScore(result.Success, result.TimingOffset.HasValue, ScoringHandler.GradeTiming(result.TimingOffset ?? TimeSpan.Zero), true);
        });

        // The A string (110 Hz, five harmonics) plucked on each beat, from half a second of silence before the song.
        double lead = 0.5;
        var samples = new float[(int)((lead + 2.5) * Rate)];
        for (int beat = 0; beat < 4; beat++)
            for (int i = 0, start = (int)((lead + beat * 0.5) * Rate); i < Rate * 0.45; i++)
            {
                double t = (double)i / Rate;
                double v = 0;
                for (int h = 1; h <= 5; h++) v += Math.Sin(2 * Math.PI * 110 * h * t) / h;
                samples[start + i] += (float)(0.25 * Math.Exp(-t / 0.25) * v);
            }
        Hear(evaluator, samples, lead);

        Assert.Equal(new[] { true, true, false, false }, results.OrderBy(r => r.EventId).Select(r => r.Success));
        Assert.InRange(calculator.TotalScore, 600, 1200);
        Assert.Equal(2, calculator.NotesHit);
        Assert.Equal(1, new SongPlayInformation(new[] { 0, 0, 2, 0, 0 }, "open-strings", 0, calculator.TotalScore, 4, 0, true).StarCount);
    }

    // A score of one 3/4 measure at 120 bpm for the piano: the chord C4 E4 G4 on each beat.
    static readonly string ThreeChords = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0"">
  <part-list><score-part id=""P1""><part-name>Piano</part-name></score-part></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes><divisions>1</divisions><time><beats>3</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>
      <direction><direction-type><metronome><beat-unit>quarter</beat-unit><per-minute>120</per-minute></metronome></direction-type></direction>"
        + string.Concat(Enumerable.Repeat(@"
      <note><pitch><step>C</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>
      <note><chord/><pitch><step>E</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>
      <note><chord/><pitch><step>G</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type></note>", 3)) + @"
    </measure>
  </part>
</score-partwise>";

    // Rule: a chord's note counts as heard from the microphone only when it is itself played, not when it sounds in
    // the harmonics of the notes played. Piano strings (four harmonics) struck on the three beats: C4 E4 G4 is right,
    // C4 E4 F4 (a wrong note) and C4 E4 (a note missing) are not.
    [Fact]
    public void AChordIsHeardOnlyWithEachOfItsNotesPlayed()
    {
        WelEvaluator evaluator = Evaluator(ThreeChords, Instrument.Piano);
        var results = new List<EventSuccessAndTiming>();
        evaluator.EventEvaluated.Subscribe(results.Add);

        double lead = 0.5;
        var samples = new float[(int)((lead + 2) * Rate)];
        int[][] played = { new[] { 60, 64, 67 }, new[] { 60, 64, 65 }, new[] { 60, 64 } };
        for (int beat = 0; beat < 3; beat++)
            for (int i = 0, start = (int)((lead + beat * 0.5) * Rate); i < Rate * 0.45; i++)
            {
                double t = (double)i / Rate;
                double v = 0;
                foreach (int note in played[beat])
                    for (int h = 1; h <= 4; h++) v += Math.Sin(2 * Math.PI * 440 * Math.Pow(2, (note - 69) / 12.0) * h * t) * Math.Exp(-t * h) / h;
                samples[start + i] += (float)(0.25 * Math.Exp(-t * 3) * v);
            }
        Hear(evaluator, samples, lead);

        Assert.Equal(new[] { true, false, false }, results.OrderBy(r => r.EventId).Select(r => r.Success));
    }
}
