using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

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
}
