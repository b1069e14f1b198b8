using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The voice's lyric labels are engine objects on the main thread: the class shares the "Engine" collection.
[Collection("Engine")]
public class LyricPhraseTests
{
    static TimeRange Seconds(double start, double end) => TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(end));

    // A voice lyrics line: syllables are joined into words, a held (empty) syllable stretches the
    // word before it, and the line text glues Middle/End syllables onto their word.
    [Fact]
    public void LyricPhraseJoinsSyllablesIntoTimedWords()
    {
        var phrase = new LyricPhrase(
            new List<string> { "lo", "ve", "", "you" },
            new List<VoiceLyrics.SyllabicType> { VoiceLyrics.SyllabicType.Begin, VoiceLyrics.SyllabicType.End, VoiceLyrics.SyllabicType.Single, VoiceLyrics.SyllabicType.Single },
            new List<TimeRange> { Seconds(1.0, 1.5), Seconds(1.5, 2.0), Seconds(2.0, 2.5), Seconds(3.0, 3.5) });

        Assert.Equal(new[] { "love", "you" }, phrase.Words);
        Assert.Equal("love you", phrase.PhraseString);
        Assert.Equal(new[] { Seconds(1.0, 2.5), Seconds(3.0, 3.5) }, phrase.TimeRanges.ToArray());
        Assert.False(phrase.IsEmpty());
    }

    // A sung note with two lyric texts (two verses) shows both labels under its block; when the block goes, both go.
    [Fact]
    public void ANoteWithTwoLyricsShowsBothLabelsAndRemovesBoth()
    {
        EngineLoop.Reset();
        UniRx.MainThreadDispatcher.Initialize();
        var score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(System.Text.Encoding.UTF8.GetBytes(@"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0""><part-list><score-part id=""P1""><part-name>Voice</part-name></score-part></part-list>
  <part id=""P1""><measure number=""1""><attributes><divisions>1</divisions><time><beats>1</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>
    <note><pitch><step>A</step><octave>4</octave></pitch><duration>1</duration><voice>1</voice><type>quarter</type>
      <lyric number=""1""><text>la</text></lyric><lyric number=""2""><text>lo</text></lyric></note></measure></part></score-partwise>"));
        ExerciseEvent note = ExerciseLoader.ScoreToExerciseEvents(new ExerciseLoader.Args(score, null, 0, Instrument.Voice, StrummingDisplayMode.Off))[0];
        var label = new GameObject("Label", typeof(TextMesh)).AddComponent<VoiceLyric>();
        label.LyricText = label.GetComponent<TextMesh>();
        label.LyricText.font = new Font();
        var root = new GameObject("Lyrics", typeof(RectTransform));
        root.SetActive(false);
        var lyrics = root.AddComponent<VoiceLyrics>();
        typeof(VoiceLyrics).GetField("voiceLyric", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(lyrics, label);
        root.SetActive(true);

        lyrics.ShowLyricsForEvent(note, 69, 0f, 4f);
        Assert.Equal(new[] { "la", "lo" }, root.GetComponentsInChildren<VoiceLyric>().Select(l => l.LyricText.text).OrderBy(t => t));
        lyrics.RemoveCurrentlyShownLyric(note);
        Assert.Empty(root.GetComponentsInChildren<VoiceLyric>());
    }
}
