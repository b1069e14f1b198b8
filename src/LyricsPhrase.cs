/*
 * Turns a lyric line given as syllables, each tagged Single, Begin, Middle or End, into the
 * display string, the list of whole words and one time range per word. The three lists passed in
 * run in parallel by index, so positions and timeRanges need at least as many entries as
 * phraseParts. Empty parts add no text and only widen time ranges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LyricsPhrase
{
    /// <summary>
    /// Pairs a fixed int with a public flag that starts false.
    /// </summary>
    public class TrackedValue
    {
        public readonly int Value;
        public bool HasBeenSet;

        public TrackedValue(int value)
        {
            Value = value;
            HasBeenSet = false;
        }
    }

    public List<string> Words { get; private set; }
    public List<TimeRange> TimeRanges { get; private set; }
    public string PhraseString { get; private set; }
		
    public LyricsPhrase(List<string> phraseParts, List<VoiceLyrics.SyllabicType> positions, List<TimeRange> timeRanges)
    {
        Words = CombinePhrasesIntoWords(phraseParts, positions, timeRanges);
        TimeRanges = CombineTimeRange(phraseParts, positions, timeRanges);
        PhraseString = GeneratePhrase(phraseParts, positions);
    }

    /// <summary>
    /// Builds the string by adding a space before Single and Begin parts and none before Middle and
    /// End, so "Hel" Begin, "lo" End, "world" Single gives "Hello world". The first non-empty part
    /// never gets a space, whatever its type.
    /// </summary>
    private string GeneratePhrase(List<string> phraseParts, List<VoiceLyrics.SyllabicType> positions)
    {
        var count = phraseParts.Count;
        string phrase = string.Empty;

        for (int i = 0; i < count; i++)
        {
            var position = positions[i];

            string phrasePart = phraseParts[i];
            if (phrasePart == string.Empty)
                continue;

            if (phrase == string.Empty)
            {
                phrase = phrasePart;
            }
            else
            {
                switch (position)
                {

                    case VoiceLyrics.SyllabicType.Single:
                        phrase += " " + phrasePart;
                        break;
                    case VoiceLyrics.SyllabicType.Begin:
                        phrase += " " + phrasePart;
                        break;
                    case VoiceLyrics.SyllabicType.Middle:
                        phrase += phrasePart;
                        break;
                    case VoiceLyrics.SyllabicType.End:
                        phrase += phrasePart;
                        break;
                }
            }
        }
        return phrase;
    }


    /// <summary>
    /// Single parts become words at once; Begin and Middle parts accumulate until End closes the
    /// word, so the example above yields "Hello" and "world". A word whose End never comes is not
    /// added.
    /// </summary>
    private List<string> CombinePhrasesIntoWords(List<string> phraseParts, List<VoiceLyrics.SyllabicType> positions, List<TimeRange> timeRanges)
    {
        var count = phraseParts.Count;
        List<string> words = new List<string>();

        string combinedWord = string.Empty;

        for (int i = 0; i < count; i++)
        {
            var position = positions[i];

            string phrasePart = phraseParts[i];

            if (phrasePart == string.Empty)
                continue;

            switch (position)
            {

                case VoiceLyrics.SyllabicType.Single:
                    words.Add(phrasePart);
                    break;
                case VoiceLyrics.SyllabicType.Begin:
                    combinedWord += phrasePart;
                    break;
                case VoiceLyrics.SyllabicType.Middle:
                    combinedWord += phrasePart;
                    break;
                case VoiceLyrics.SyllabicType.End:
                    combinedWord += phrasePart;
                    words.Add(combinedWord);
                    combinedWord = string.Empty;
                    break;
            }
        }
        return words;
    }

    /// <summary>
    /// Mirrors the word grouping so the result holds one range per word in the same order: Single
    /// adds its own range, Begin starts a range, Middle and End widen it, and End adds it.
    /// </summary>
    private List<TimeRange> CombineTimeRange(List<string> phraseParts, List<VoiceLyrics.SyllabicType> positions, List<TimeRange> timeRanges)
    {
        var count = phraseParts.Count;
        List<TimeRange> combinedTimeRanges = new List<TimeRange>();

        TimeRange combinedTimeRange = new TimeRange();
        // True while a Begin has opened a word that no End has closed yet, which decides where an
        // empty part's range goes.
        bool wordInProgress = false;

        for (int i = 0; i < count; i++)
        {
            string phrasePart = phraseParts[i];
            VoiceLyrics.SyllabicType position = positions[i];
            TimeRange timeRange = timeRanges[i];

            // An empty part stretches the previous word's range, e.g. a word at 1–2 s followed by
            // an empty part at 2–3 s yields 1–3 s. Between Begin and End it stretches the word
            // being built instead. Empty parts before the first word are dropped.
            if (phrasePart == string.Empty && wordInProgress)
            {
                combinedTimeRange = combinedTimeRange.Union(timeRange);
                continue;
            }
            else if (phrasePart == string.Empty && combinedTimeRanges.Count > 0)
            {
                combinedTimeRanges[combinedTimeRanges.Count - 1] = combinedTimeRanges[combinedTimeRanges.Count - 1].Union(timeRange);
                continue;
            }
            else if (phrasePart == string.Empty)
                continue;

            switch (position)
            {
                case VoiceLyrics.SyllabicType.Single:
                    combinedTimeRanges.Add(timeRange);
                    break;
                case VoiceLyrics.SyllabicType.Begin:
                    combinedTimeRange = timeRange;
                    wordInProgress = true;
                    break;
                case VoiceLyrics.SyllabicType.Middle:
                    combinedTimeRange = combinedTimeRange.Union(timeRange);
                    break;
                case VoiceLyrics.SyllabicType.End:
                    combinedTimeRange = combinedTimeRange.Union(timeRange);
                    combinedTimeRanges.Add(combinedTimeRange);
                    combinedTimeRange = new TimeRange();
                    wordInProgress = false;
                    break;
            }
        }

        return combinedTimeRanges;
    }
}
