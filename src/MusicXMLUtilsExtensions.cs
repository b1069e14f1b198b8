using System;
using System.Linq;
using System.Text;
using MusicScore;
using MusicXMLUtils.Structure;
using DM = MusicXMLUtils.Structure.DegreeTypeValue;
using Harmony = MusicXMLUtils.Structure.Harmony;

/// <summary>
/// Contains some extension methods created and used by the tools for MuseScore API
/// </summary>
public static class MusicXMLUtilsExtensions
{
    /// <summary>
    /// Calculates the actual MIDI pitch represented by this note,
    /// handling arbitrary floating point alteration values
    /// </summary>
    public static float GetMidiPitch(this MusicXMLUtils.Structure.Pitch pitch)
    {
        PitchClass pitchClass = pitch.Step.GetPitchClass();
        // MIDI octave numbering puts C4 at 60: (4 + 1) * 12 = 60, so C4 with Alter 0 gives 60 and
        // A4 gives 60 + 9 = 69.
        float octaveOffsetInSemitances = (pitch.Octave + 1) * 12;
        // Alter is kept fractional here, so a quarter-tone sharp C4 (Alter 0.5) yields 60.5 rather
        // than being snapped to a semitone.
        return octaveOffsetInSemitances + (int)pitchClass + (float)pitch.Alter;
    }

    /// <summary>
    /// Calculates the actual MIDI pitch represented by this note,
    /// handling arbitrary floating point alteration values
    /// </summary>
    public static int GetRoundedMidiPitch(this MusicXMLUtils.Structure.Pitch pitch)
    {
        // Math.Round uses banker's rounding by default, so 60.5 rounds to 60 and 61.5 rounds to
        // 62.
        return (int)Math.Round(pitch.GetMidiPitch());
    }

    public static int GetPitchClassIndex(this MusicXMLUtils.Structure.Pitch pitch)
    {
        return Utilities.MidiNoteToPitchClassIndex(pitch.GetRoundedMidiPitch());
    }

    public static PitchClass GetPitchClass(this MusicXMLUtils.Structure.Pitch pitch)
    {
        // The cast relies on PitchClass having its members numbered in the same order as the
        // indices returned by MidiNoteToPitchClassIndex.
        return (PitchClass)pitch.GetPitchClassIndex();
    }


    public static PitchClass GetPitchClass(this MusicXMLUtils.Structure.Step step)
    {
        switch (step)
        {
            case MusicXMLUtils.Structure.Step.C:
                return PitchClass.C;
            case MusicXMLUtils.Structure.Step.D:
                return PitchClass.D;
            case MusicXMLUtils.Structure.Step.E:
                return PitchClass.E;
            case MusicXMLUtils.Structure.Step.F:
                return PitchClass.F;
            case MusicXMLUtils.Structure.Step.G:
                return PitchClass.G;
            case MusicXMLUtils.Structure.Step.A:
                return PitchClass.A;
            case MusicXMLUtils.Structure.Step.B:
                return PitchClass.B;

            // Any step outside the seven named ones falls back to C rather than throwing.
            default:
                return PitchClass.C;
        }
    }


    public static string DisplayString(this MusicXMLUtils.Structure.Step step)
    {
        switch (step)
        {
            case MusicXMLUtils.Structure.Step.C:
                return "C";
            case MusicXMLUtils.Structure.Step.D:
                return "D";
            case MusicXMLUtils.Structure.Step.E:
                return "E";
            case MusicXMLUtils.Structure.Step.F:
                return "F";
            case MusicXMLUtils.Structure.Step.G:
                return "G";
            case MusicXMLUtils.Structure.Step.A:
                return "A";
            case MusicXMLUtils.Structure.Step.B:
                return "B";

            // An unrecognised step yields an empty name, so GetNoteName would then return only the
            // accidental and octave.
            default:
                return string.Empty;
        }
    }


    /// <summary>
    /// Creates a pitch class name for a pitch
    /// </summary>
    /// <param name="pitch">the pitch</param>
    /// <param name="includeOctave">whether or not to include the octave in the pitch class name</param>
    /// <returns>the name</returns>
    public static string GetNoteName(this MusicXMLUtils.Structure.Pitch pitch, bool includeOctave = true)
    {
        string name = pitch.Step.DisplayString();
        // Alter is split at half a semitone: -0.5 and below reads as flat, 0.5 and above as sharp,
        // and anything between gets no accidental. Double flats and sharps still show a single
        // sign.
        if (pitch.Alter <= -0.5m)
        {
            name += "b";
        }
        else if (pitch.Alter >= 0.5m)
        {
            name += "#";
        }
        if (includeOctave)
        {
            name += pitch.OctaveStr;
        }
        return name;
    }

    /// <summary>
    ///  A pitch adhering to westernized chromatic steps of octaves from A-G: (A0, A#0, B0, ..., A1, ...)
    /// </summary>
    public static MusicXMLUtils.Structure.Pitch TransposeBySteps(this MusicXMLUtils.Structure.Pitch pitch, int transposeAmount)
    {
        // This moves diatonic steps (letter names), not semitones, and Alter is left untouched.
        // With seven steps, B4 moved by +2 gives 6 + 2 = 8, which wraps to step 1 (D) with the
        // octave raised to 5.
        int nstep = (int)pitch.Step + transposeAmount;
        // Context: if is negative, lower octave
        while (nstep < 0)
        {
            // This mutates and returns the same Pitch instance, so callers that hold it see the
            // change too.
            pitch.Octave--;
            nstep += Utilities.NumberOfPitchSteps;
        }
        // Context: if greater tha N, jump octaves
        while (nstep >= Utilities.NumberOfPitchSteps)
        {
            pitch.Octave++;
            nstep -= Utilities.NumberOfPitchSteps;
        }
        pitch.Step = (Step)nstep;
        return pitch;
    }

    /// <summary>
    /// Gets the root of the harmony, if there is one.
    /// Each harmony has on Root, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <returns>the root of the harmony</returns>
    public static Root GetSingleRoot(this Harmony harmony)
    {
        // Single() throws unless Items has exactly one element. A non-Root element yields null.
        return harmony.Items.Single() as Root;
    }


    public static MusicXMLUtils.Structure.Pitch ToPitch(this MusicXMLUtils.Structure.Root root)
    {
        // The octave is always 0 because chord roots carry no octave. RootStep and RootAlter must
        // both be set, or .Value throws.
        return new MusicXMLUtils.Structure.Pitch(root.RootStep.Value, 0, root.RootAlter.Value);
    }

    /// <summary>
    /// Sets the root of the harmony. Each harmony has on Root, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <param name="root">the new root to set</param>
    public static void SetSingleRoot(this Harmony harmony, Root root)
    {
        harmony.Items = new object[] { root };
    }

    /// <summary>
    /// Gets the kind value of the specific kind of the harmony. Each harmony has on Kind, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <returns>the kind value of the harmony</returns>
    public static KindValue GetSingleKindValue(this Harmony harmony)
    {
        // Single() throws if Kind is null, empty or holds more than one entry.
        return harmony.Kind.Single().Value;
    }

    /// <summary>
    /// Sets the kind value of the specifc kind of the harmony. Each harmony has on Kind, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <param name="kindValue"> the kind value</param>
    public static void SetSingleKindValue(this Harmony harmony, KindValue kindValue)
    {
        harmony.Kind = new Kind[] { new Kind() { Value = kindValue } };
    }


    /// <summary>
    /// Gets the bass note of the harmony, if there is one. Each harmony can have at most one Bass, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <returns>the bass note of the current harmony</returns>
    public static Bass GetSingleBass(this Harmony harmony)
    {
        Bass[] bass = harmony.Bass;
        // Only the first element is read. A non-null but empty array throws.
        return bass == null ? null : bass[0];
    }

    /// <summary>
    /// Sets the bass note of the harmony, if there is one. Each harmony can have at most on Bass, so its LINQ Enumerable[Single()] can be accessed directly
    /// </summary>
    /// <param name="harmony">the current harmony</param>
    /// <param name="bass">the bass note to set</param>
    public static void SetSingleBass(this Harmony harmony, Bass bass)
    {
        // Passing null clears the bass entirely rather than storing an array holding null.
        harmony.Bass = bass == null ? null : new Bass[] { bass };
    }

    /// <summary>
    /// An extension method to create a root from a step, includes alteration modifier comventions
    /// </summary>
    /// <param name="step">the step for the root</param>
    /// <param name="alter">an option integer describing root alteration </param>
    public static Root CreateRoot(this Step step, int alter = 0)
    {
        return new StepAndAlter(step, alter).ToRoot();
    }

    #region Display

    /// <summary>
    /// Converts the root to a string presentation with alterations and unicode symbols (e.g. F#, B♭)
    /// </summary>
    /// <param name="root">the root note</param>
    /// <returns>A presentation of it as a string</returns>
    public static string ToDisplayString(this Root root)
    {
        // Fractional alterations are truncated toward zero by the int cast, so 0.5 shows as no
        // accidental.
        return StepAndAlter.DisplayString(root.RootStep.Value, (int)root.RootAlter.Value);
    }

    /// <summary>
    /// Converts the bass to a string presentation with alterations and unicode symbols (e.g. F#, B♭)
    /// </summary>
    /// <param name="bass">the bass note</param>
    /// <returns>A presentation of it as a string</returns>
    public static string ToDisplayString(this Bass bass)
    {
        return StepAndAlter.DisplayString(bass.BassStep.Value, (int)bass.BassAlter.Value);
    }

    /// <summary>
    /// Converts the harmony to a string presentation with alterations and unicode symbols (e.g. Gm6, B♭m7♭5)
    /// </summary>
    /// <param name="chord">the harmony note</param>
    /// <returns>A presentation of it as a string</returns>
    public static string ToDisplayString(this Harmony chord)
    {
        Kind kind = chord.Kind.Single();
        // An Other kind with text "O" is returned alone, without root or bass.
        if (kind.Value == KindValue.Other && kind.Text == "O") // (Other) kind with text 'O'
        {
            return kind.Text;
        }

        StringBuilder sb = new StringBuilder(chord.GetSingleRoot().ToDisplayString());


        // Kind text, when present, replaces both the generated chord-type suffix and the degree
        // list.
        if (string.IsNullOrEmpty(kind.Text))
        {
            sb.Append(kind.Value.GetChordTypeString());


            if (chord.Degree != null) // there's no need to check for Specified, as Degree is not a nullable type and if there is no degree specified it's null
            {
                foreach (Degree degree in chord.Degree)
                {
                    // Degrees are appended in document order, directly after the kind suffix.
                    sb.Append(degree.ToDisplayString());
                }
            }
        }
        else
        {
            sb.Append(kind.Text);
        }

        Bass bass = chord.GetSingleBass();
        if (bass != null)
        {
            sb.Append("/");
            sb.Append(bass.ToDisplayString());
        }

        return sb.ToString();
    }

    public static string ToDisplayString(this Degree degree)
    {
        string alterDisplay = StepAndAlter.GetAlterDisplay((int)degree.DegreeAlter.Value);
        // symbols come from https://en.wikipedia.org/wiki/Degree_(music)#Unicode
        string degreeValueString = string.Format("{0}{1}", alterDisplay, degree.DegreeValue.Value);

        switch (degree.DegreeType.Value)
        {
            case DM.Add:
                return "add" + degreeValueString;
            case DM.Subtract:
                return "omit" + degreeValueString;
            case DM.Alter:
                return string.Format("({0})", degreeValueString);

            default:
                // Any degree type besides add, subtract or alter aborts display of the whole
                // chord.
                throw new ArgumentException("Unhanled degree type value " + degree.DegreeType.Value);
        }

    }

    #endregion


    #region Clef

    private static Pitch GetCenterPitch(this ClefSign sign)
    {
        switch (sign)
        {
            case ClefSign.G:
                return new Pitch(Step.G, octave: 4, alter: 0m);
            case ClefSign.F:
                return new Pitch(Step.F, octave: 3, alter: 0m);
            case ClefSign.C:
                // C clef relies on the constructor's default alteration.
                return new Pitch(Step.C, octave: 4);
            case ClefSign.TAB:
                // Tab staves have no pitched lines, so they get no centre pitch.
                return null;
            default:

                return null;
        }
    }

    /// <summary>
    /// Gets the pitch of the center line of the staff for this clef. <para />
    /// The center line conventionally is
    ///     G2 for G clef,
    ///     F4 for F clef, and
    ///     C4 for C clef
    /// </summary>
    /// <param name="clef">the Clef</param>
    /// <returns>the pitch of the center line</returns>
    public static Pitch GetStaffCenterLinePitch(this Clef clef)
    {
        // GetCenterPitch builds a new Pitch on every call, so transposing it below leaves no
        // shared state behind.
        Pitch current = clef.Sign.GetCenterPitch();

        if (current == null)
        {
            // cannot handle unknown Clef sign or TAB staffs yet; return no center line pitch
            return null;
        }

        // Each staff line is two diatonic steps away from its neighbour, and line 3 is the centre.
        // A G clef on line 2 gives (3 - 2) * 2 = 2 steps, moving G4 up to B4.
        int transposeBySteps = (3 - clef.Line) * 2;

        current.TransposeBySteps(transposeBySteps);
        // OctaveChange is applied after the step shift, which covers clefs such as the treble clef
        // that sounds an octave lower.
        current.Octave += clef.OctaveChange;
        return current;
    }
    #endregion
}
