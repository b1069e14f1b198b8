/*
 * Extension helpers that read an IFretsAndActions as per-string fret and action pairs and turn
 * them into pitch facts. Each helper decides whether a string sounds through StringHasPitch, and a
 * pitch is the open-string note plus the fret, so the open-note array must be indexed the same way
 * as the frets.
 */
using MusicRepresentations;

public static class FretsAndActions
{
    /// <summary>
    /// Both return the same object, viewed through the fret or the action interface that
    /// IFretsAndActions carries.
    /// </summary>
    public static IFrets GetFrets(this IFretsAndActions fretsAndActions) => fretsAndActions;
    public static IActions GetActions(this IFretsAndActions fretsAndActions) => fretsAndActions;

    public static bool StringHasPitch(this IFretsAndActions fretsAndActions, int stringIndex)
        => StringHasPitch(fretsAndActions.GetFrets()[stringIndex], fretsAndActions.GetActions()[stringIndex]);

    /// <summary>
    /// Whether an individual string has pitch, given by its given fret and action
    /// </summary>
    public static bool StringHasPitch(sbyte fret, ActionType action)
    {
        // A string sounds only with a real fret and an action that plays it; fret -1, Unspecified,
        // Took and M all count as silent.
        return fret != -1
                       && action != ActionType.Unspecified
                       && action != ActionType.Took
                       && action != ActionType.M;
    }

    /// <summary>
    /// Fills MIDI per string, writing -1 for silent strings, e.g. an open note of 40 with fret 3
    /// gives 43; both arrays must match the string count or it throws before writing anything.
    /// </summary>
    public static void FretsToMIDINotes(this IFretsAndActions fretsAndActions, sbyte[] openStringNotes, int[] MIDI)
    {
        if (fretsAndActions.StringCount != openStringNotes.Length)
        {
            throw new System.ArgumentOutOfRangeException(nameof(openStringNotes), "FretsToMIDINotes data lengths don't match");
        }

        if (fretsAndActions.StringCount != MIDI.Length)
        {
            throw new System.ArgumentOutOfRangeException(nameof(MIDI), "FretsToMIDINotes data lengths don't match");
        }

        for (int i = 0; i < fretsAndActions.StringCount; i++)
        {
            MIDI[i] = GetMidiOnString(fretsAndActions, openStringNotes, i);
        }
    }

    public static sbyte GetMidiOnString(this IFretsAndActions fretsAndActions, sbyte[] openStringNotes, int stringIndex)
    {
        if (fretsAndActions.StringCount != openStringNotes.Length)
        {
            throw new System.ArgumentOutOfRangeException(nameof(openStringNotes), "FretsToMIDINotes data lengths don't match");
        }

        var fretsStruct = fretsAndActions.GetFrets();
        return StringHasPitch(fretsAndActions, stringIndex) ? (sbyte)(openStringNotes[stringIndex] + fretsStruct[stringIndex]) : (sbyte)-1;
    }
    /// <summary>
    /// Returns the pitch of the lowest-index pitched string even when several strings sound, and
    /// null when none does.
    /// </summary>
    public static sbyte? GetSingleNoteMidiValue(this IFretsAndActions fretsAndActions, sbyte[] openStringNotes)
    {
        var fretsStruct = fretsAndActions.GetFrets();
        for (int i = 0; i < fretsStruct.Length; i++)
        {
            if (StringHasPitch(fretsAndActions, i))
                return (sbyte)(openStringNotes[i] + fretsStruct[i]);
        }
        return null;
    }

    public static int GetPitchedStringCount(this IFretsAndActions fretsAndActions)
    {
        var fretsStruct = fretsAndActions.GetFrets();
        int sum = 0;
        for (int i = 0; i < fretsStruct.Length; i++)
        {
            if (StringHasPitch(fretsAndActions, i))
                sum++;
        }
        return sum;
    }

    /// <summary>
    /// Silent strings are skipped, so a string with fret -1 never matches.
    /// </summary>
    public static bool ContainsMidiNote(this IFretsAndActions fretsAndActions, byte midiNote, sbyte[] openStringNotes)
    {
        var fretsStruct = fretsAndActions.GetFrets();
        for (int i = 0; i < fretsStruct.Length; i++)
        {
            if (!StringHasPitch(fretsAndActions, i))
                continue;

            if (midiNote == fretsStruct[i] + openStringNotes[i])
                return true;
        }
        return false;
    }

    public static int[] GetActiveMIDIArray(this IFretsAndActions fretsAndActions, sbyte[] openStringNotes)
    {
        var fretsStruct = fretsAndActions.GetFrets();
        // The array has one slot per sounding string, filled in string order, so slots do not
        // match string indices, e.g. pitched strings 1 and 4 land in slots 0 and 1.
        int[] MIDIArray = new int[fretsAndActions.GetPitchedStringCount()];
        int ind = 0;
        for (int i = 0; i < fretsStruct.Length; i++)
        {
            if (StringHasPitch(fretsAndActions, i))
            {
                MIDIArray[ind] = fretsStruct[i] + openStringNotes[i];
                ind++;
            }
        }
        return MIDIArray;
    }

    public static int? GetFirstPitchedStringIndex(this IFretsAndActions fretsAndActions)
    {
        for (int i = 0; i < fretsAndActions.StringCount; i++)
        {
            if (StringHasPitch(fretsAndActions, i))
                return i;
        }
        return null;
    }

    public static int? GetSinglePitchedStringIndex(this IFretsAndActions fretsAndActions)
    {
        // Gives an index when exactly one string sounds; zero or two or more give null, whereas
        // GetFirstPitchedStringIndex returns the first of several.
        int? pitchedIndex = null;
        for (int i = 0; i < fretsAndActions.StringCount; i++)
        {
            if (StringHasPitch(fretsAndActions, i))
            {
                if (pitchedIndex == null)
                {
                    pitchedIndex = i;
                }
                else
                {
                    return null;
                }
            }
        }

        return pitchedIndex;
    }

    /// <summary>
    /// Builds one line listing every fret and then every action, each value followed by ", ".
    /// </summary>
    public static string ToStringAsCSV(this IFretsAndActions fretsAndActions)
    {
        var frets = fretsAndActions.GetFrets();
        var str = "Frets: ";

        for (int f = 0; f < frets.Length; f++)
        {
            str += frets[f] + ", ";
        }

        var actions = fretsAndActions.GetActions();
        str += ", Actions: ";

        for (int f = 0; f < actions.Length; f++)
        {
            str += actions[f] + ", ";
        }

        return str;
    }

}
