/*
 * Keeps an accumulating list of Guitar Pro beats and offers static queries on notes: finding the
 * note played on a given string within a beat, and testing a note's slide and hammer-on/pull-off
 * effects. Each query treats a null beat, note or effects object as no match.
 */
using P31RestKit;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using PhoneGuitarTab.Tablature.GuitarPro;

public class GuitarProBeatLoader
{
    public GuitarProBeatLoader()
    {
        LoadedGuitarProBeats = new List<Beat>();
    }

    /// <summary>
    /// Beats accumulate across AddBeats calls until ClearBeats empties the list.
    /// </summary>
    public List<Beat> LoadedGuitarProBeats { get; private set; }

    public void ClearBeats()
    {
        LoadedGuitarProBeats.Clear();
    }

    public void AddBeats(List<Beat> beats)
    {
        LoadedGuitarProBeats.AddRange(beats);
    }

    public static Note GetNoteWithStringIndex(Beat beat, int index)
    {
        if (beat == null) return null;
        // Returns the first note whose StringIndex matches, or null if none does; beat.Notes
        // itself must not be null.
        for (int i = 0, count = beat.Notes.Length; i < count; i++)
        {
            if (beat.Notes[i].StringIndex == index)
            {
                return beat.Notes[i];
            }
        }
        return null;
    }

    public static bool IsSlide(Note note)
    {
        if (note == null) return false;
        if (note.Effects == null) return false;
        Slide s = note.Effects.Slide;
        // Both shift and legato slides count here.
        return (s == Slide.ShiftSlide || s == Slide.LegatoSlide);
    }

    public static bool HasHammerOrPull(Note note)
    {
        if (note == null) return false;
        if (note.Effects == null) return false;
        return note.Effects.HammerOnPullOff;
    }

    public static bool IsHammerOrSlide(Note note)
    {
        if (note == null) return false;
        if (note.Effects == null) return false;
        // Unlike IsSlide, only a shift slide counts here; a legato slide returns false.
        return note.Effects.HammerOnPullOff || note.Effects.Slide == Slide.ShiftSlide;
    }

}
