/*
 * Turns parallel per-syllable lists of text, syllabic types and time ranges into one lyric line:
 * whole words, one time range per word and a display string. The constructor runs three
 * independent passes over the same inputs, and each pass walks words.Count entries, so the
 * syllabic and range lists must be at least that long. Words and TimeRanges grow on exactly the
 * same cases (a non-empty Single or End entry), so index i of one matches index i of the other.
 */
using Privaren.Utilities;
using System;
using System.Collections.Generic;

public class LyricPhrase
{
    public List<TimeRange> TimeRanges
    {
        get; private set;
    }

    public List<string> Words
    {
        get; private set;
    }

    public string PhraseString
    {
        get; private set;
    }

    /// <summary>
    /// Pairs a fixed integer with a flag that starts false; only the flag can change after
    /// construction.
    /// </summary>
    public class SettableValue
    {
        public bool HasBeenSet;
        public readonly int Value;

        public SettableValue(int value)
        {
            Value = value;
            HasBeenSet = false;
        }
    }

    public LyricPhrase(List<string> wordList, List<VoiceLyrics.SyllabicType> syllabicList, List<TimeRange> timeRangeList)
    {
        // Example: words ["lo","ve","me"] with [Begin, End, Single] gives Words ["love","me"],
        // TimeRanges of two entries and PhraseString "love me".
        Words = JoinWords(wordList, syllabicList, timeRangeList);
        TimeRanges = JoinTimeRanges(wordList, syllabicList, timeRangeList);
        PhraseString = BuildPhraseString(wordList, syllabicList);
    }

    /// <summary>
    /// Gets the phrase that this word combination is used in.
    /// </summary>
    string BuildPhraseString(List<string> words, List<VoiceLyrics.SyllabicType> syllabics)
    {
        var count = words.Count;

        string phrase = string.Empty;
        for (int i = 0; i < count; ++i)
        {
            // The first non-empty entry starts the phrase whatever its syllabic type, so a leading
            // Middle or End never gets a space in front.
            var syllabic = syllabics[i];
            var word = words[i];
            if (word == string.Empty)
            {
                continue;
            }

            if (phrase == string.Empty)
            {
                phrase = word;
                continue;
            }

            // Single and Begin open a new word and get a separating space; Middle and End continue
            // the previous syllable and are glued on without one.
            switch (syllabic)
            {
                case VoiceLyrics.SyllabicType.Single:
                    {
                        phrase += " " + word;
                        break;
                    }
                case VoiceLyrics.SyllabicType.Begin:
                    {
                        phrase += " " + word;
                        break;
                    }
                case VoiceLyrics.SyllabicType.Middle:
                    {
                        phrase += word;
                        break;
                    }
                case VoiceLyrics.SyllabicType.End:
                    {
                        phrase += word;
                        break;
                    }
            }
        }
        return phrase;
    }

    /// <summary>
    /// Joins the syllables into whole words.
    /// </summary>
    /// <param name="words">Words.</param>
    /// <param name="syllabics">Syllabic.</param>
    /// <param name="ranges">Ranges.</param>
    List<string> JoinWords(List<string> words, List<VoiceLyrics.SyllabicType> syllabics, List<TimeRange> ranges)
    {
        var count = words.Count;

        var newList = new List<string>();
        var newRanges = new List<TimeRange>();
        string infoString = string.Empty;
        var infoRange = new TimeRange();

        for (int i = 0; i < count; ++i)
        {
            var syllabic = syllabics[i];
            var word = words[i];
            var range = ranges[i];

            if (word == string.Empty)
            {
                continue;
            }

            // Begin and Middle only accumulate; the word is emitted when its End arrives, so a
            // Begin or Middle run with no following End is not added to the result.
            switch (syllabic)
            {
                case VoiceLyrics.SyllabicType.Single:
                    {
                        newList.Add(word);
                        newRanges.Add(range);
                        break;
                    }

                case VoiceLyrics.SyllabicType.Begin:
                    {
                        infoString += word;
                        infoRange = infoRange.Union(range);
                        break;
                    }
                case VoiceLyrics.SyllabicType.Middle:
                    {
                        infoString += word;
                        infoRange = infoRange.Union(range);
                        break;
                    }
                case VoiceLyrics.SyllabicType.End:
                    {
                        infoString += word;
                        infoRange = infoRange.Union(range);
                        // Every entry added here is non-empty because empty syllables were skipped
                        // above, so Words never holds an empty string.
                        newList.Add(infoString);
                        newRanges.Add(infoRange);
                        infoString = string.Empty;
                        infoRange = new TimeRange();
                        break;
                    }
            }
        }

        return newList;
    }

    /// <summary>
    /// Joins the syllables' time ranges into whole words' time ranges.
    /// </summary>
    /// <param name="words">Words.</param>
    /// <param name="syllabics">Syllabic.</param>
    /// <param name="ranges">Ranges.</param>
    private List<TimeRange> JoinTimeRanges(List<string> words, List<VoiceLyrics.SyllabicType> syllabics, List<TimeRange> ranges)
    {
        var count = words.Count;

        List<TimeRange> newRanges = new List<TimeRange>();

        TimeRange timeRangeBuilder = new TimeRange();

        for (int i = 0; i < count; ++i)
        {
            var word = words[i];
            var syllabic = syllabics[i];
            var range = ranges[i];

            // An empty syllable after at least one finished word stretches that word's range to
            // cover it, e.g. a last word at 1–2 s and an empty entry at 2–3 s becomes 1–3 s; an
            // empty entry before any word is dropped.
            if (word == string.Empty && newRanges.Count > 0)
            {
                timeRangeBuilder = newRanges[newRanges.Count - 1].Union(range);
                newRanges[newRanges.Count - 1] = timeRangeBuilder;
                continue;
            }
            else if (word == string.Empty)
            {
                continue;
            }

            switch (syllabic)
            {
                case VoiceLyrics.SyllabicType.Single:
                    {
                        newRanges.Add(range);
                        break;
                    }

                case VoiceLyrics.SyllabicType.Begin:
                    {
                        timeRangeBuilder = range;
                        break;
                    }

                case VoiceLyrics.SyllabicType.Middle:
                    {
                        timeRangeBuilder = timeRangeBuilder.Union(range);
                        break;
                    }

                case VoiceLyrics.SyllabicType.End:
                    {
                        // A non-positive builder duration means no Begin preceded this End since
                        // the last reset, so the End's own range is used alone instead of a union
                        // with the empty builder.
                        timeRangeBuilder = timeRangeBuilder.Duration <= TimeSpan.Zero ? range : timeRangeBuilder.Union(range);
                        newRanges.Add(timeRangeBuilder);
                        timeRangeBuilder = new TimeRange();
                        break;
                    }
            }
        }
        return newRanges;
    }

    /// <summary>
    /// Since Words only ever holds non-empty strings, this returns true exactly when the phrase has
    /// no words.
    /// </summary>
    public bool IsEmpty()
    {
        for (int i = 0; i < Words.Count; i++)
        {
            if (!string.IsNullOrEmpty(Words[i]))
            {
                return false;
            }
        }
        return true;
    }
}
