/*
 * Declares the Instrument enum and extension methods that classify instruments. They also map
 * instruments to MIDI programs, string counts, string thickness lists and open-string note tables,
 * and parse names into instruments. Only Guitar, Bass and Ukulele get string-related data, and
 * Piano and Voice also have open-note tables. Other members fall through to defaults such as null,
 * -1, the piano program or the guitar table. The classification checks are independent and do not
 * call one another.
 */
using UnityEngine;
using System;
using Privaren.Utilities;

public enum Instrument
{
	Unknown,
	Guitar,
	Piano,
	Bass,
	Ukulele,
	Voice,
	SopranoUkulele,
	LeadGuitar,
	RhythmGuitar,
	Any,
	None,
	ElectricGuitar,
	Cello,
	Drums,
	AcousticGuitar,
	AcousticBass,
	ElectricBass,
	Violin,
	Sax,
	SheetMusic,
	SllabusKnowledge,
	Classroom,
}

public static class InstrumentEx
{
    /// <summary>
    /// Each open-string note table has six slots, and ukulele and bass fill their two unused slots
    /// with -1. GetStandardOpenStringNotes returns these arrays directly, so a caller that writes
    /// into one changes it for every later caller.
    /// </summary>
    readonly static sbyte[] guitar = {64, 59, 55, 50, 45, 40};
    readonly static sbyte[] ukulele = {69, 64, 60, 67, -1, -1};
    readonly static sbyte[] bass = {43, 38, 33, 28, -1, -1};
    readonly static sbyte[] keyboard = {36, 36, 36, 36, 36, 36};
    readonly static sbyte[] voice = {36, 36, 36, 36, 36, 36};

	public static string DisplayString(this Instrument instrument)
	{
		return instrument.ToString();
	}

	public static string ApiString(this Instrument instrument)
	{
		// Lower-cases the enum name, so SopranoUkulele gives "sopranoukulele".
		return instrument.ToString().ToLower();
	}

    public static bool IsTunable(this Instrument instrument)
    {
        return instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele;
    }

    public static bool UsesChordMaps(this Instrument instrument)
    {
        return instrument == Instrument.Guitar || instrument == Instrument.Ukulele;
    }

    /**
     * Check if tablature is allowed in homework or not.
     **/
    public static bool MayUseTablature(this Instrument instrument)
    {
        return instrument == Instrument.Guitar || instrument == Instrument.Bass || instrument == Instrument.Ukulele;

    }

    /**
     * Return the general MIDI number corresponding to the instrument
     **/
	public static MidiUtilities.MidiInstrument DefaultMidiInstrument(this Instrument instrument)
	{
		switch (instrument)
		{
			case Instrument.Guitar:  return MidiUtilities.MidiInstrument.AcousticGuitarNylon;
			case Instrument.Ukulele: return MidiUtilities.MidiInstrument.AcousticUkulele;
			case Instrument.Bass:    return MidiUtilities.MidiInstrument.AcousticBass;
			case Instrument.Voice:   return MidiUtilities.MidiInstrument.SynthVoice;
			// Every member not listed, including Unknown, None and Any, maps to the grand piano
			// program.
			default:                 return MidiUtilities.MidiInstrument.AcousticGrandPiano;
		}
	}

    /// <summary>
    /// Builds a new array on every call, with length matching GetStringCount for the three string
    /// instruments. Any other instrument gets null, so callers must check.
    /// </summary>
    public static float[] GetStringThickness(this Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Bass:
                return new float[] { 0.7f, 0.8f, 0.9f, 1.0f };
            case Instrument.Guitar:
                return new float[] { 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1.0f };
            case Instrument.Ukulele:
                return new float[] { 0.7f, 0.9f, 1.0f, 0.8f };
           default:
                return null;
        }
    }

    public static bool IsPluckedStringInstrument(this Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Guitar:
            case Instrument.Bass:
            case Instrument.Ukulele:
                return true;
            default:
                return false;
        }
    }

    public static int GetStringCount(this Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Bass:
            case Instrument.Ukulele:
                return 4;
            case Instrument.Guitar:
                return 6;
            default:
                // -1 marks every instrument without a string count here, including Piano and
                // stringed members such as Cello and Violin.
                return -1;
        }
    }
    /// <summary>
    /// Strips spaces and matches case-insensitively, so "acoustic guitar" yields AcousticGuitar.
    /// Null or empty input gives Unknown, but a name that matches no member leaves the Guitar
    /// default in place. Enum.Parse also accepts numeric strings, so "3" yields Bass.
    /// </summary>
    public static Instrument Parse(this string instrumentName)
    {
        if (string.IsNullOrEmpty(instrumentName))
        {
            return Instrument.Unknown;
        }

        Instrument result = Instrument.Guitar;
       instrumentName = instrumentName.Replace(" ", string.Empty);

        try
        {
            result = (Instrument)Enum.Parse(typeof(Instrument), instrumentName, true);
        }
        catch (ArgumentException)
        {
            // Ignored, just means an unknown instrument
        }

        return result;
    }

    public static sbyte[] GetStandardOpenStringNotes(this Instrument instrument)
    {
        switch (instrument)
        {
            case (Instrument.Guitar):
                return guitar;
            case (Instrument.Piano):
                return keyboard;
            case (Instrument.Ukulele):
                return ukulele;
            case (Instrument.Bass):
                return bass;
            case (Instrument.Voice):
                return voice;
        }

        // Any instrument without its own table, Unknown included, logs an error and still receives
        // the six-string guitar table.
        UnityEngine.Debug.LogError("Unknown instrument");
        return guitar;
    }

    public static bool IsValidForChordTrainer(this Instrument instrument)
    {
        switch (instrument)
        {
            case Instrument.Guitar:
            case Instrument.Ukulele:
                return true;
            default:
                return false;
        }
    }

}
