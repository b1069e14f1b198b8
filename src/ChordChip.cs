/*
 * Converts between per-string fret arrays and a compact text form with one character per string.
 * ChordFretsToChordChip writes strings from the last index down to index 0, and ToFrets reads a
 * character window back in that reversed order, so text written by one is read back by the other
 * string for string.
 */
using MusicRepresentations;

public static class ChordChip
{
    /// <summary>
    /// Returns the frets as ChordChip string. Starts from the highest string.
    /// </summary>
    public static string ChordFretsToChordChip(this IFretsAndActions fretsAndActions, sbyte[] openStringNotes, Instrument instrument)
    {
        var frets = fretsAndActions.GetFrets();
        var standardOpenStringNotes = instrument.GetStandardOpenStringNotes();
        string chord = string.Empty;
        for (int i = frets.Length - 1; i >= 0; i--)
        {
            if (!fretsAndActions.StringHasPitch(i))
            {
                chord += FretToChar(-1);
                continue;
            }
            // Shifts the fret by the tuning difference so it is written against standard tuning,
            // e.g. an open note of 38 against a standard 40 turns fret 5 into 3.
            int realFret = frets[i] + openStringNotes[i] - standardOpenStringNotes[i];

            chord += FretToChar((sbyte)realFret);
        }
        return chord;
    }
    const string CHARS_ORIG = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwyz~+:;=#$%! ";
    const string CHARS_SPECIAL = "-_.,()[]{}<>@";

    /// <summary>
    /// Fret to char representation in ChordChip
    /// </summary>
    public static char FretToChar(sbyte fret)
    {
        if (fret == -1)
            return 'x';
        if (fret >= 0 && fret < CHARS_ORIG.Length)
            return CHARS_ORIG[fret];
        // Frets below -1 index the second set by -fret - 1, so -3 picks its third character; a
        // fret outside both sets gives '?'.
        if (fret <= -1 && -fret - 1 < CHARS_SPECIAL.Length)
            return CHARS_SPECIAL[-fret - 1];

        return '?';
    }

    public static sbyte CharToFret(char c)
    {
        if (c == 'x')
            return -1;

        return (sbyte)CHARS_ORIG.IndexOf(c);
    }

    public static void ToFrets(sbyte[] outFrets, string chord, int startInd = 0)
    {
        int len = outFrets.Length;
        for (int i = 0; i < len; i++)
        {
            // The window is read from its end, e.g. with six strings outFrets[0] takes
            // chord[startInd + 5].
            char cc = chord[startInd + len - 1 - i];
            outFrets[i] = CharToFret(cc);
        }
    }
}
