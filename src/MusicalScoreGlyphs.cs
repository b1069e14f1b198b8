/*
 * Turns note types, stem directions, accidentals, rests, clefs, octave shifts and dot counts into
 * the short strings that stand for their glyphs, plus a few layout offsets. The overloads that
 * take a score note read its graphic note type and stem direction and pass them to the enum
 * overloads. The combined methods choose between the rest and note variants. Most unmatched values
 * give an empty string. GetRestGlyph also logs a warning, GetClefWithOctaveChangeGlyph returns
 * null for an unlisted octave change, and GetOctaveShiftGlyph throws for an unlisted size.
 */
using MusicXMLUtils.Structure;
using UnityEngine;

public static class MusicalScoreGlyphs
{
    /// <summary>
    /// Offsets the dot a little up so it's more in the middle of the staff line. This is approximately a third of space.
    /// </summary>
    public const float DotYOffset = 0.6f;

    #region Note heads

    /// <summary>
    /// A stem counts as up only when NoteStem equals Up. Any other stem value gives the stem-down
    /// glyph.
    /// </summary>
    public static string GetNoteGlyph(MusicScore.Note note)
    {
        var noteType = note.GraphicDuration.GraphicNoteType;
        bool stemUp = note.NoteStem == StemValue.Up;
        return GetNoteGlyph(noteType, stemUp);
    }

    /// <summary>
    /// A whole note has one glyph whatever its stem. Types shorter than a 16th return an empty
    /// string.
    /// </summary>
    public static string GetNoteGlyph(NoteTypeValue noteType, bool stemUp)
    {
        switch (noteType)
        {
            case NoteTypeValue.Whole:
                return "w";
            case NoteTypeValue.Half:
                return stemUp ? "h" : "H";
            case NoteTypeValue.Quarter:
                return stemUp ? "q" : "Q";
            case NoteTypeValue.Eighth:
                return stemUp ? "e" : "E";
            case NoteTypeValue.Item16th:
                return stemUp ? "x" : "X";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Whole and half notes have their own heads. Every other type shares one head glyph.
    /// </summary>
    public static string GetNoteHeadGlyph(NoteTypeValue noteType)
    {
        switch (noteType)
        {
            case NoteTypeValue.Whole:
                return "w";
            case NoteTypeValue.Half:
                return "˙";
            default:
                return "œ";
        }
    }

    /// <summary>
    /// A full-measure rest always gets the whole rest glyph, whatever its graphic type. Other notes
    /// get the complete note glyph, not only the head.
    /// </summary>
    public static string GetNoteOrRestGlyph(MusicScore.Note note)
    {
        // special case of cross measure rest
        if (note.Rest && note.FullMeasureRest)
            return GetRestGlyph(NoteTypeValue.Whole);

        return note.Rest ? GetRestGlyph(note.GraphicDuration.GraphicNoteType) : GetNoteGlyph(note);
    }

    #endregion

    #region Note flags

    public static string GetFlagGlyph(MusicScore.Note note)
    {
        var noteType = note.GraphicDuration.GraphicNoteType;
        bool stemUp = note.NoteStem == StemValue.Up;
        return GetFlagGlyph(noteType, stemUp);
    }

    /// <summary>
    /// Only eighth and 16th notes map to flags. Every other type, longer or shorter, returns an
    /// empty string.
    /// </summary>
    public static string GetFlagGlyph(NoteTypeValue noteType, bool stemUp)
    {
        switch (noteType)
        {
            case NoteTypeValue.Eighth:
                return stemUp ? "j" : "J";
            case NoteTypeValue.Item16th:
                return stemUp ? "r" : "R";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Rests are handled as in GetNoteOrRestGlyph, but notes yield the head alone, with no stem or
    /// flag.
    /// </summary>
    public static string GetNoteHeadOrRestGlyph(MusicScore.Note note)
    {
        if (note.Rest && note.FullMeasureRest)
            return GetRestGlyph(NoteTypeValue.Whole);
        return note.Rest ? GetRestGlyph(note.GraphicDuration.GraphicNoteType) : GetNoteHeadGlyph(note.GraphicDuration.GraphicNoteType);
    }

    #endregion

    #region Accidentals

    /// <summary>
    /// Double sharp and flat-flat are the only double accidentals mapped. Other values return an
    /// empty string.
    /// </summary>
    public static string GetAccidentalGlyph(AccidentalValue accidental)
    {
        switch (accidental)
        {
            case AccidentalValue.Flat:
                return "b";
            case AccidentalValue.Sharp:
                return "#";
            case AccidentalValue.Natural:
                return "n";
            case AccidentalValue.DoubleSharp:
                return "‹";
            case AccidentalValue.FlatFlat:
                return "∫";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Sharp and flat share -2.1 and natural uses -1.8. Every other value, including ones with no
    /// glyph, falls back to -2.
    /// </summary>
    public static float GetAccidentalOffset(AccidentalValue accidental)
    {
        switch (accidental)
        {
            case AccidentalValue.Sharp:
                return -2.1f;
            case AccidentalValue.Flat:
                return -2.1f;
            case AccidentalValue.Natural:
                return -1.8f;
            default:
                return -2f;
        }
    }

    #endregion

    #region Rests

    /// <summary>
    /// Covers whole rests through 64th rests. Any other type logs a warning naming the type and
    /// returns an empty string.
    /// </summary>
    public static string GetRestGlyph(NoteTypeValue noteType)
    {
        switch (noteType)
        {
            case NoteTypeValue.Whole:
                return "∑";
            case NoteTypeValue.Half:
                return "Ó";
            case NoteTypeValue.Quarter:
                return "Œ";
            case NoteTypeValue.Eighth:
                return "‰";
            case NoteTypeValue.Item16th:
                return "≈";
            case NoteTypeValue.Item32nd:
                return "®";
            case NoteTypeValue.Item64th:
                return "Ù";
            default:
                Debug.LogWarning("Unknown note graphic type " + noteType);
                return string.Empty;
        }
    }

    #endregion

    #region Clefs

    /// <summary>
    /// G, F and C signs are mapped. Any other sign returns an empty string.
    /// </summary>
    public static string GetClefGlyph(ClefSign clefSign)
    {
        switch (clefSign)
        {
            case ClefSign.G:
                return "&";
            case ClefSign.F:
                return "?";
            case ClefSign.C:
                return "B";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Each octave change from -2 to 2 has its own glyph set. The C clef has variants only for 0
    /// and -1, and an unlisted sign within a handled change returns an empty string.
    /// </summary>
    public static string GetClefWithOctaveChangeGlyph(Clef clef)
    {
        if (clef.OctaveChange == 0)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "!";
                case ClefSign.F:
                    return "3";
                case ClefSign.C:
                    return ";";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == -1)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "#";
                case ClefSign.F:
                    return "5";
                case ClefSign.C:
                    return ".";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == -2)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "\"";
                case ClefSign.F:
                    return "4";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == 1)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "$";
                case ClefSign.F:
                    return "6";
                default:
                    return string.Empty;
            }
        }
        else if (clef.OctaveChange == 2)
        {
            switch (clef.Sign)
            {
                case ClefSign.G:
                    return "%";
                case ClefSign.F:
                    return "7";
                default:
                    return string.Empty;
            }
        }
        
        // A change outside -2 to 2 reaches this point, so the caller gets null rather than an
        // empty string.
        return null;
    }

    #endregion

    /// <summary>
    /// Up and Down accept only the sizes "8" and "15". Any other size throws
    /// NotImplementedException with the size in the message. Other shift types return an empty
    /// string without checking the size.
    /// </summary>
    public static string GetOctaveShiftGlyph(OctaveShift octaveShift)
    {
        if (octaveShift.Type == UpDownStopContinue.Up)
        {
            switch (octaveShift.Size)
            {
                case "8":
                    return "C";
                case "15":
                    return "G";
                default:
                    throw new System.NotImplementedException("OctaveShift size " + octaveShift.Size + " not implemented");
            }
        }
        else if (octaveShift.Type == UpDownStopContinue.Down)
        {
            switch (octaveShift.Size)
            {
                case "8":
                    return "B";
                case "15":
                    return "F";
                default:
                    throw new System.NotImplementedException("OctaveShift size " + octaveShift.Size + " not implemented");
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Zero gives an empty string and larger counts give that many periods, for example 4 → "....".
    /// A negative count makes the string constructor throw ArgumentOutOfRangeException.
    /// </summary>
    public static string GetDotsGlyph(int dotCount)
    {
        switch (dotCount)
        {
            case 1:
                return ".";
            case 2:
                return "..";
            case 3:
                return "...";
            case 0:
                return string.Empty;
            default:
                return new string('.', dotCount);
        }
    }
}
