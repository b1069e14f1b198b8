/*
 * Static palettes of colours for chord blocks, strings and chord pitches. String lookups clamp the
 * string number into the chosen palette. Chord names map through their pitch class to one of
 * twelve colours. Evaluation results map to a success colour, a failure colour or no colour.
 */
using Drasaren.WelEvaluator;
using UnityEngine;

public static class ColorHandler
{
    public static readonly Color SuccessfullChordBlockColor = new Color32(132, 200, 34, 255);
    public static readonly Color FailedChordBlockColor = new Color32(242, 058, 18, 255);
    public static readonly Color XChordBlockColor = new Color32(255, 121, 000, 255);
    public static readonly Color OChordBlockColor = new Color32(071, 216, 236, 255);
    public static readonly Color VoiceNoteColor = new Color32(247, 169, 006, 255);

    /// <summary>
    /// String colours are indexed by string number. The success palette below differs from this one
    /// only in its first entry.
    /// </summary>
    private static readonly Color[] defaultStringColors = new Color[] {
        new Color32(142, 142, 142, 255),
        new Color32(247, 169, 006, 255),
        new Color32(200, 032, 255, 255),
        new Color32(000, 175, 254, 255),
        new Color32(246, 110, 080, 255)
    };

    private static readonly Color[] successColorChecksStringColors = new Color[] {
        new Color32(88,175,50, 255),
        new Color32(247,169,6, 255),
        new Color32(200,32,255, 255),
        new Color32(0, 175, 254, 255),
        new Color32(246,110,80, 255)
    };

    private static readonly Color[] chordPitchColors = new Color[] {
        new Color32(003, 175, 242, 255),
        new Color32(000, 146, 211, 255),
        new Color32(002, 133, 198, 255),
        new Color32(255, 176, 000, 255),
        new Color32(255, 157, 000, 255),
        new Color32(234, 139, 000, 255),
        new Color32(255, 102, 102, 255),
        new Color32(237, 100, 100, 255),
        new Color32(209, 090, 090, 255),
        new Color32(192, 000, 255, 255),
        new Color32(160, 033, 214, 255),
        new Color32(133, 039, 183, 255)
    };


    public static Color GetStringColor(sbyte stringNumber)
    {
        return GetStringColorFromColorPalette(stringNumber, defaultStringColors);
    }

    public static Color GetSuccessColorCheckStringColor(sbyte stringNumber)
    {
        return GetStringColorFromColorPalette(stringNumber, successColorChecksStringColors);
    }

    private static Color GetStringColorFromColorPalette(sbyte stringNumber, Color[] colorPalette)
    {
        // Clamping means out-of-range numbers reuse the edge colours. With five entries, a string
        // number of -1 gives index 0 and 7 gives index 4.
        int colorIndex = Mathf.Clamp(stringNumber, 0, colorPalette.Length - 1);
        return colorPalette[colorIndex];
    }

    public static Color GetChordPitchColor(string capoTransposedChordName)
    {
        // The literal names X and O skip the pitch lookup and get their own fixed block colours.
        if (capoTransposedChordName == "X") { return XChordBlockColor; }
        else if (capoTransposedChordName == "O") { return OChordBlockColor; }
        
        int pitchClass = ChordLibrary.GetPitchClassForChordName(capoTransposedChordName);
        // A pitch class of -1 from the library falls back to index 0, the first colour. Any other
        // value is used directly as an index into the twelve entries.
        if (pitchClass == -1)
        {
            pitchClass = 0;
        }
        return chordPitchColors[pitchClass];
    }

    /// <summary>
    /// Returns null for an unsuccessful event that is flagged as an auto-pause event, so callers
    /// can tell that case apart from a plain failure.
    /// </summary>
    public static Color? GetChordSuccessColor(EventSuccessAndTiming e)
    {
        if (e.Success)
        {
            return SuccessfullChordBlockColor;
        } 
        else if (e.Event.IsAutoPauseEvent)
        {
            return null;
        }
        else
        {
            return FailedChordBlockColor;
        }
    }
}
