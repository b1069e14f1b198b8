using System.Linq;

/// <summary>
/// Questions about the player's instrument and the instrument a score is written for.
/// </summary>
public static partial class InstrumentUtilities
{
    /// <summary>The current instrument is played on strings with frets (guitar, bass, ukulele).</summary>
    public static bool IsStringInstrumentUser
    {
        get { return ProfileManager.CurrentInstrument.IsPluckedStringInstrument(); }
    }

    /// <summary>
    /// The player may make and edit songs in the song creator (user-generated content): it is
    /// made for string instruments, so this is a string-instrument player.
    /// </summary>
    public static bool IsUgcStringInstrumentEditorUser
    {
        get { return IsStringInstrumentUser; }
    }

    /// <summary>
    /// Guesses the instrument from a track's open-string notes (-1 marks an unused string): four
    /// or five strings reaching down to bass range (the E an octave below the guitar's lowest
    /// string, 28, up to 43) are a bass, four higher strings a ukulele, anything else a guitar.
    /// </summary>
    public static Instrument GuessInstrumentFromTuningNotes(sbyte[] tuningNotes)
    {
        var strings = tuningNotes.Where(note => note > -1).ToList();
        if (strings.Count == 0)
        {
            return Instrument.Guitar;
        }
        int lowest = strings.Min();
        if ((strings.Count == 4 || strings.Count == 5) && lowest <= 43)
        {
            return Instrument.Bass;
        }
        if (strings.Count == 4)
        {
            return Instrument.Ukulele;
        }
        return Instrument.Guitar;
    }
}
