/*
 * Turns a GpLyrics into timed syllables and groups them into measure partitions. Convert chains
 * two lazy iterators: MakeSyllables splits the raw text with SplitIntoWords and gives each
 * non-rest beat of each mapped measure the next syllable, timed through the grid at 96 ticks.
 * MakeLyricsPartition then cuts that stream wherever a gap appears between syllables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoneGuitarTab.Tablature.GuitarPro;
using MusicScore;

// Internal utilities.
static class GpLyricsConverter
{
    /// <summary>
    /// Convert a guitar pro lyrics object into on safe for time queries.
    /// </summary>
    /// <param name="lyrics">Lyrics object from Guitar pro file.</param>
    /// <param name="grid">Time grid for time conversions.</param>
    /// <returns>Converted lyrics.</returns>
    public static IEnumerable<MeasureLyricsPartition> Convert(GpLyrics lyrics, ScoreTimeGrid grid)
    {
        return MakeLyricsPartition(MakeSyllables(lyrics, grid));
    }

    // Convert GP lyrics lines to timed syllables.
    static IEnumerable<GpLyricSyllable> MakeSyllables(GpLyrics lyrics, ScoreTimeGrid grid)
    {
        int measure_c = grid.MeasureStructure.MeasureIndices.Length;
        var words = SplitIntoWords(lyrics.rawLyricsString);
        int i = 0;

        for (int j = 0; j < measure_c; j++)
        {
            int global_j = grid.MeasureStructure.MeasureIndices[j];

            if (global_j < 0)
            {
                // Measures with a negative index are skipped without consuming any syllables, so
                // the text continues in the next mapped measure.
                continue;
            }

            List<Beat> beats_in_measure = lyrics.beatLists[global_j];
            MusicScore.ITimeSignature timeSignature = grid.MeasureStructure.GetTimeSignature(global_j);
            int n_beat = beats_in_measure.Count;
            int ticks_in_bar = 0;

            for (int k = 0; k < n_beat; k++)
            {
                Beat beat = beats_in_measure[k];
                int ticks_in_note = GuitarProToMusicScoreConverter.ToNotationDuration(beat).ToTicks(96);

                // Rests, and beats after the text runs out, take no syllable but still advance
                // ticks_in_bar, so later beats in the bar keep their correct start.
                if (beat.RestBit || i >= words.Length)
                {
                    ticks_in_bar += ticks_in_note;
                    continue;
                }

                // The position uses the local index j, while the beats come from the global
                // measure global_j.
                ScorePosition note_start_pos = timeSignature.TicksInBarToScorePosition(j, ticks_in_bar, 96);
                TimeSpan note_start = grid.FromScorePosition(note_start_pos);

                ScorePosition note_end_pos = timeSignature.TicksInBarToScorePosition(j, ticks_in_bar + ticks_in_note, 96);
                TimeSpan note_end = grid.FromScorePosition(note_end_pos);

                yield return new GpLyricSyllable(TimeRange.FromStartAndEnd(note_start, note_end), words[i]);

                i++;
                ticks_in_bar += ticks_in_note;
            }
        }
    }

    // Given all the syllables, detect partitions on measure boundaries.
    static IEnumerable<MeasureLyricsPartition> MakeLyricsPartition(IEnumerable<GpLyricSyllable> syllables)
    {
        TimeSpan? time = null; //null if it's the first syllable of a partition
        var partition = new List<GpLyricSyllable>(4);

        using (var enumerator = syllables.GetEnumerator())
        {
            var hasPendingSyllable = enumerator.MoveNext();

            while (hasPendingSyllable)
            {
                GpLyricSyllable s = enumerator.Current;

                // A new partition starts only when this syllable begins strictly after the
                // previous one ended. For example, an end at 2.0s and a start at 2.0s stay
                // together, but a start at 2.5s flushes. The enumerator is not advanced here, so
                // the same syllable is re-read with time null and opens the new partition.
                if (time != null && s.Time.Start > time)
                {
                    yield return new MeasureLyricsPartition(partition);
                    partition = new List<GpLyricSyllable>(4);
                    time = null;
                }
                else
                {
                    partition.Add(s);
                    time = s.Time.End;
                    hasPendingSyllable = enumerator.MoveNext();
                }
            }
        }

        // This emits the final partition. The count check matters because the
        // MeasureLyricsPartition constructor calls First() on the list.
        if (partition != null && partition.Count > 0)
        {
            yield return new MeasureLyricsPartition(partition);
        }
    }

    // Split the lyrics string into 'words' aka syllables each corresponding to a single note (“-” means
    // appoggiatura, and “ ” means next note).
    static string[] SplitIntoWords(string lyrics_raw)
    {
        // Splits on spaces and newlines and drops empty entries, so repeated separators yield no
        // empty syllables.
        string[] words = lyrics_raw.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        var split_words = new List<string>();

        foreach (string word in words)
        {
            var splits = word.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            for (int u = 0, u_c = splits.Length; u < u_c; u++)
            {
                string split_word = splits[u];
                // Every piece except the last gets " -" appended. For example, "hel-lo" becomes
                // "hel -" and "lo". A trailing hyphen, as in "lo-", yields just "lo" because the
                // empty piece is removed.
                if (u < u_c - 1)
                {
                    split_word += " -";
                }
                split_words.Add(split_word);
            }
        }

        words = split_words.ToArray();

        return words;
    }
}
