/// <summary>
/// One note of a chase-the-note step. Type says which of NormalizedOffset, MidiOffset or MidiValue
/// gives the note; Duration is in seconds; HarmonyOffset is in semitones.
/// </summary>
public class MidiInformation
{
    public MidiValueType Type { get; set; }
    public float NormalizedOffset { get; set; }
    public int MidiValue { get; set; }
    public int MidiOffset { get; set; }
    public float Duration { get; set; }
    public bool IsHidden { get; set; }
    public int HarmonyOffset { get; set; }
}
