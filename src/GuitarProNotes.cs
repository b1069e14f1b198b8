using System.Collections.Generic;
using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// The Guitar Pro notes of the exercise being played: the beats of its track in play order, each
/// with its notes by string, so a beat's note on a string can be found.
/// </summary>
public class GuitarProNotes
{
    private readonly List<Beat> beats = new List<Beat>();

    /// <summary>The beats in play order (one per exercise event, as the bend minigame reads them).</summary>
    public List<Beat> LoadedGuitarProBeats
    {
        get { return beats; }
    }

    public void Add(Beat beat)
    {
        beats.Add(beat);
    }

    /// <summary>The beat's note on the string; null when the string does not sound in it.</summary>
    public Note GetNoteForString(Beat beat, int stringIndex)
    {
        if (beat == null || beat.Notes == null)
        {
            return null;
        }
        foreach (Note note in beat.Notes)
        {
            if (note.StringIndex == stringIndex)
            {
                return note;
            }
        }
        return null;
    }
}
