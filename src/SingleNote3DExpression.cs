using PhoneGuitarTab.Tablature.GuitarPro;
using UnityEngine;

/// <summary>
/// The technique marks drawn on a note block of the 3D tab: a slide up or down, a bend, a
/// vibrato and a hammer-on or pull-off. Each mark is a child object of the note prefab; showing
/// an expression switches on the marks of the note's technique and every other mark off.
/// </summary>
public class SingleNote3DExpression : MonoBehaviour
{
    public GameObject SlideUpMark;
    public GameObject SlideDownMark;
    public GameObject BendMark;
    public GameObject VibratoMark;
    public GameObject LegatoMark;

    /// <summary>
    /// From a Guitar Pro note's effects. A slide to the next note goes the way the fret changes
    /// (nextFretDifference above 0 is up); no effects shows no mark.
    /// </summary>
    public void ShowExpression(NoteEffects effects, int nextFretDifference)
    {
        bool slideUp = false, slideDown = false, bend = false, vibrato = false, legato = false;
        if (effects != null)
        {
            bend = effects.Bend != null;
            vibrato = effects.Vibrato;
            legato = effects.HammerOnPullOff;
            switch (effects.Slide)
            {
                case Slide.ShiftSlide:
                case Slide.LegatoSlide:
                    slideUp = nextFretDifference > 0;
                    slideDown = nextFretDifference < 0;
                    break;
                case Slide.SlideOutUpwards:
                case Slide.SlideIntoFromBelow:
                    slideUp = true;
                    break;
                case Slide.SlideOutDownwards:
                case Slide.SlideIntoFromAbove:
                    slideDown = true;
                    break;
            }
        }
        SetMarks(slideUp, slideDown, bend, vibrato, legato);
    }

    /// <summary>
    /// From a MusicXML note and the note after it on the same string: a slide that starts here goes
    /// the way the fret changes, a hammer-on or pull-off that starts here shows the legato mark.
    /// </summary>
    public void ShowExpression(MusicScore.Note note, MusicScore.Note nextNote)
    {
        int fretDifference = 0;
        if (nextNote != null && note.StringAndFret != null && nextNote.StringAndFret != null)
        {
            fretDifference = nextNote.StringAndFret.Fret - note.StringAndFret.Fret;
        }
        bool slide = note.Slide == MusicScore.Connection.Start;
        bool legato = note.HammerOn == MusicScore.Connection.Start || note.PullOff == MusicScore.Connection.Start;
        SetMarks(slide && fretDifference > 0, slide && fretDifference < 0, note.Bend != null, false, legato);
    }

    private void SetMarks(bool slideUp, bool slideDown, bool bend, bool vibrato, bool legato)
    {
        SetMark(SlideUpMark, slideUp);
        SetMark(SlideDownMark, slideDown);
        SetMark(BendMark, bend);
        SetMark(VibratoMark, vibrato);
        SetMark(LegatoMark, legato);
    }

    private static void SetMark(GameObject mark, bool visible)
    {
        if (mark != null)
        {
            mark.SetActive(visible);
        }
    }
}
