/*
 * Reads lyric data from an exercise event's notes: the syllable texts in note order, or a single
 * syllabic value.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MusicScore;
using MusicXMLUtils.Structure;
using UnityEngine;

public class VoiceLyrics : MonoBehaviour
{
    public static List<string> GetEventLyrics(ExerciseEvent item)
    {
        ReadOnlyCollection<Note> notes = item.AllNotes;
        // A null note list gives null, while notes without lyrics give an empty list.
        if (notes == null)
        {
            return null;
        }

        List<string> lyricSyllables = new List<string>();

        foreach (Note note in notes)
        {
            if (note.Lyrics == null)
            {
                continue;
            }

            // Only TextElementData items are kept, so a note with two text items adds two entries.
            lyricSyllables.AddRange(note.Lyrics.GetItems<TextElementData>(LyricComponentType.Text).OfType<TextElementData>().Select(
                x => x.Value));
        }

        return lyricSyllables;
    }

    public static Syllabic GetSyllabic(ExerciseEvent item)
    {
        Syllabic syllabic = Syllabic.Null;
        ReadOnlyCollection<Note> notes = item.AllNotes;

        if (notes == null || notes.Count == 0)
        {
            return syllabic;
        }

        foreach (Note note in notes)
        {
            if (note.Lyrics == null)
            {
                continue;
            }

            List<Syllabic> lyricSyllabic = note.Lyrics.GetItems<Syllabic>(LyricComponentType.Syllabic).OfType<Syllabic>()
                .ToList();

            // Later notes overwrite earlier ones, so the last note with a syllabic wins, and
            // finding none leaves Syllabic.Null.
            if (lyricSyllabic.Count > 0)
            {
                syllabic = lyricSyllabic.First();
            }
        }

        return syllabic;
    }
}
