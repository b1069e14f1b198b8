using System;
using System.Collections.Generic;
using System.Linq;
using Privaren.Utilities;
using PhoneGuitarTab.Tablature.GuitarPro;
using MusicScore;

/// <summary>
/// Internal representation for the lyrics related to a single measure in a GP file.
/// Guaranteed to be nonempty.
/// </summary>
class MeasureLyricsPartition : ITimed
{
    /// <summary>
    /// The syllables in this partition.
    /// Guaranteed to be in order and to be non-empty.
    /// </summary>
    public readonly List<GpLyricSyllable> Syllables;

    public TimeRange Time { get; private set; }

    internal MeasureLyricsPartition(List<GpLyricSyllable> syllables)
    {
        // The span runs from the first syllable's start to the last one's end, so an empty list
        // throws here; callers only pass lists holding at least one syllable.
        TimeRange time = syllables.First().Time;
        TimeRange timeLast = syllables.Last().Time;
        Time = TimeRange.FromStartAndEnd(time.Start, timeLast.End);
        
        // The list is kept as passed, not copied, so the caller must not change it afterwards.
        Syllables = syllables;
    }

    /// <summary>
    /// Get the whole lyrics text of this measure.
    /// </summary>
    /// <returns>The text.</returns>
    public string GetTextString()
    {
        var sb = new System.Text.StringBuilder();

        foreach(var syllable in Syllables)
        {
            sb.Append(syllable.Text);
            sb.Append(' ');
        }

        // Each syllable is followed by a space, so TrimEnd drops only the one after the last. A
        // syllable ending in " -" keeps its hyphen.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Take a partial syllable and split into previous and next phrase.
    /// </summary>
    /// <param name="syll">The syllable at which to cut.</param>
    /// <returns>The pair of previous words and next words.</returns>
    public GpLyricsCursor.CurrentPhrase Split(GpLyricSyllable syll)
    {
        var sb_prev = new System.Text.StringBuilder();
        var sb_next = new System.Text.StringBuilder();

        foreach (var syllable in Syllables)
        {
            // A syllable that starts at or before the cut syllable goes to the highlighted part.
            // This includes the cut syllable itself, so the syllable being sung ends that part.
            System.Text.StringBuilder sb = syllable.Time.Start <= syll.Time.Start ? sb_prev : sb_next;

            sb.Append(syllable.Text);
            sb.Append(' ');
        }

        return new GpLyricsCursor.CurrentPhrase(sb_prev.ToString().TrimEnd(), sb_next.ToString().TrimEnd());
    }
}
