using PhoneGuitarTab.Tablature.GuitarPro;

/// <summary>
/// Reading a Guitar Pro beat string by string (the tab view joins a note to its neighbours on the
/// same string).
/// </summary>
public static class GpBeatExtensions
{
    /// <summary>The beat's note on the string; null without a beat or without a note there.</summary>
    public static Note FretOrDefault(this Beat beat, int stringIndex)
    {
        if (beat == null || beat.Notes == null)
        {
            return null;
        }
        foreach (Note note in beat.Notes)
        {
            if (note != null && note.StringIndex == stringIndex)
            {
                return note;
            }
        }
        return null;
    }

    /// <summary>
    /// True unless the note is joined to the next one by a hammer-on/pull-off or a slide; true
    /// for no note.
    /// </summary>
    public static bool HasNoSlurOrHammer(this Note note)
    {
        if (note == null || note.Effects == null)
        {
            return true;
        }
        return !note.Effects.HammerOnPullOff && note.Effects.Slide == Slide.None;
    }
}
