// The game's helpers naming a percussion sound in a MusicXML drum part.
using System.Globalization;

public static class MidiPercussionExtensions
{
    /// <summary>The id of the sound's score and midi instrument in a drum part, e.g. "I36" for bass drum 1.</summary>
    public static string ToInstrumentId(this MidiPercussion percussion)
    {
        return "I" + ((int)percussion).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>MusicXML's midi-unpitched value: the MIDI note counted from 1.</summary>
    public static string ToMidiUnpitched(this MidiPercussion percussion)
    {
        return ((int)percussion + 1).ToString(CultureInfo.InvariantCulture);
    }
}
