using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Splits the lyrics of an exercise's score into the phrases the voice lyrics page shows. Each
/// event gives one syllable (its first lyric text, or empty), its syllabic and its time range; a
/// phrase ends at an event with a lyrics line-end note or at the last event. Phrases without any
/// text are dropped.
/// </summary>
public static class LyricPhraseParser
{
    public static IEnumerable<LyricPhrase> Parse(ExerciseData exerciseData)
    {
        List<LyricPhrase> phrases = new List<LyricPhrase>();
        List<string> words = new List<string>();
        List<VoiceLyrics.SyllabicType> syllabics = new List<VoiceLyrics.SyllabicType>();
        List<TimeRange> timeRanges = new List<TimeRange>();

        foreach (ExerciseEvent exerciseEvent in exerciseData.EnumerateEvents())
        {
            List<string> lyrics = VoiceLyrics.GetEventLyrics(exerciseEvent);
            words.Add(lyrics != null && lyrics.Count > 0 ? lyrics[0] : string.Empty);
            syllabics.Add(VoiceLyrics.GetSyllabic(exerciseEvent));
            timeRanges.Add(exerciseEvent.Time);

            bool phraseEnd = exerciseEvent.NextEvent == null || exerciseEvent.AllNotes.Any(note => note.IsLyricsLineEndNote());
            if (phraseEnd)
            {
                // The lists are copied because they are cleared for the next phrase.
                LyricPhrase phrase = new LyricPhrase(words.ToList(), syllabics.ToList(), timeRanges.ToList());
                if (!phrase.IsEmpty())
                {
                    phrases.Add(phrase);
                }
                words.Clear();
                syllabics.Clear();
                timeRanges.Clear();
            }
        }
        return phrases;
    }
}
